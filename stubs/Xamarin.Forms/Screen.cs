// Stand-in for the platform renderer and the finger: the main loop, the "settled" rule, dialogs, reports and the commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public sealed partial class Screen
    {
        static readonly HashSet<object> requests = new HashSet<object>();
        static Screen current;

        readonly TextWriter echo;
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<string> reports = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<Timer> timers = new List<Timer>();
        readonly LoopContext context;
        Thread thread;
        int pending;
        int operations;
        bool stopping;
        Exception crash;

        static Screen()
        {
            DiagnosticListener.AllListeners.Subscribe(new RequestCounter());
        }

        public Screen(TextWriter echo = null)
        {
            this.echo = echo;
            context = new LoopContext(this);
        }

        public static Screen Current => current;

        public IReadOnlyList<string> Reports
        {
            get
            {
                lock (reports)
                    return reports.ToList();
            }
        }

        public bool Closed { get; private set; }

        public string Text => Call(Render);

        public void Start(Func<Application> createApp)
        {
            current = this;
            thread = new Thread(Loop) { IsBackground = true, Name = "Main loop" };
            thread.Start();
            Call(() =>
            {
                VisualElement.FocusedElement = null;
                createApp().Show();
                return 0;
            });
            echo?.WriteLine(Text);
            WaitSettled();
        }

        public void Report(string line)
        {
            lock (reports)
            {
                reports.Add(line);
                echo?.WriteLine("* " + line);
            }
        }

        public Task<string> AskAsync(string prompt)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Open(new Dialog { Title = prompt, Close = (i, text) => answer.TrySetResult(text) });
            return answer.Task;
        }

        // A dialog with buttons; its task gives the index of the chosen button, or -1 when dismissed by the back key.
        internal static Task<int> Ask(string title, string message, string[] choices)
        {
            var screen = current ?? throw new InvalidOperationException("No screen is showing the app.");
            var chosen = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            screen.Open(new Dialog { Title = title, Message = message, Choices = choices, Close = (i, text) => chosen.TrySetResult(i) });
            return chosen.Task;
        }

        void Open(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        Dialog TopDialog
        {
            get
            {
                lock (dialogs)
                    return dialogs.LastOrDefault();
            }
        }

        void CloseDialog(Dialog dialog, int index, string text)
        {
            lock (dialogs)
                dialogs.Remove(dialog);
            dialog.Close(index, text);
        }

        public void Invoke(Action action)
        {
            if (Closed)
                throw new InvalidOperationException("The app is closed.");
            Call(() =>
            {
                action();
                return 0;
            });
            WaitSettled();
        }

        public void Tap(int n) => Invoke(() => Activate(Thing(n)));

        public void Type(int n, string text) => Invoke(() =>
        {
            var thing = Thing(n);
            if (!(thing.View is InputView input))
            {
                Activate(thing);
                input = VisualElement.FocusedElement as InputView ?? throw new ArgumentException($"{n} is not a text field.");
            }
            if (input.IsReadOnly || !input.Focus())
                throw new ArgumentException($"{n} does not take text.");
            text = text ?? "";
            input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            input.Unfocus();
            input.SendReturn();
        });

        public void Back() => Invoke(() =>
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                CloseDialog(dialog, -1, null);
                return;
            }
            var app = Application.Current;
            var front = app?.FrontPage;
            if (front == null || front.SendBackButtonPressed())
                return;
            if (app.ModalStack.Count > 0)
                app.PopModal();
            else
            {
                Report("Back: the app closed.");
                Close();
            }
        });

        public void Tab(string name) => Invoke(() =>
        {
            var page = Application.Current?.FrontPage;
            while (page != null && !(page is TabbedPage))
                page = page.Front;
            var tabs = page as TabbedPage ?? throw new ArgumentException("No tabs are showing.");
            tabs.CurrentPage = tabs.Children.FirstOrDefault(p => string.Equals(p.Title, name.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"No tab \"{name}\": {string.Join(", ", tabs.Children.Select(p => p.Title))}");
        });

        public void Swipe(bool left, int n) => Invoke(() =>
        {
            var view = Thing(n).View;
            var direction = left ? SwipeDirection.Left : SwipeDirection.Right;
            var swiped = false;
            foreach (var swipe in view?.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList() ?? new List<SwipeGestureRecognizer>())
                swiped |= swipe.SendSwiped(view, direction);
            if (!swiped)
                throw new ArgumentException($"{n} cannot be swiped {direction.ToString().ToLowerInvariant()}.");
        });

        public void Answer(string choice) => Invoke(() =>
        {
            var dialog = TopDialog ?? throw new ArgumentException("No dialog is open.");
            choice = (choice ?? "").Trim();
            if (dialog.Choices == null)
            {
                CloseDialog(dialog, -1, choice.Equals("cancel", StringComparison.OrdinalIgnoreCase) ? null : choice);
                return;
            }
            var index = Array.FindIndex(dialog.Choices, c => string.Equals(c.Trim(), choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new ArgumentException($"No choice \"{choice}\": {string.Join(", ", dialog.Choices)}");
            CloseDialog(dialog, index, dialog.Choices[index]);
        });

        public int Find(string text) => Call(() => Find(Render(), text));

        public void Run(string command)
        {
            var c = command.Trim();
            var space = c.IndexOf(' ');
            var word = space < 0 ? c : c.Substring(0, space);
            var rest = space < 0 ? "" : c.Substring(space + 1);
            if (int.TryParse(word, out var n))
            {
                if (space < 0)
                    Tap(n);
                else
                    Type(n, rest);
                return;
            }
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (word.ToLowerInvariant())
            {
                case "back":
                    Back();
                    break;
                case "tab":
                    Tab(rest);
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "swipe" when parts.Length == 2 && (parts[0] == "left" || parts[0] == "right") && int.TryParse(parts[1], out n):
                    Swipe(parts[0] == "left", n);
                    break;
                default:
                    throw new ArgumentException($"Unknown command \"{c}\": use N, N text, back, tab NAME, swipe left|right N, answer CHOICE, quit.");
            }
        }

        public void RunConsole(TextReader input, TextWriter output)
        {
            output.WriteLine(Text);
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    break;
                output.WriteLine("> " + line);
                try
                {
                    Run(line);
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is TimeoutException)
                {
                    output.WriteLine("? " + e.Message);
                }
                output.WriteLine(Closed ? "(the app is closed)" : Text);
            }
        }

        public void Close()
        {
            Closed = true;
            Stop();
        }

        public void Stop()
        {
            lock (queue)
            {
                stopping = true;
                Monitor.PulseAll(queue);
            }
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        internal static void Post(Action action)
        {
            var screen = current;
            if (screen?.thread == null)
                action();
            else
                screen.Enqueue(action);
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var screen = current ?? throw new InvalidOperationException("No screen is showing the app.");
            Timer timer = null;
            timer = new Timer(_ => screen.Enqueue(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (screen.timers)
                    {
                        screen.timers.Remove(timer);
                        timer.Dispose();
                    }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (screen.timers)
                screen.timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        void Enqueue(Action action)
        {
            lock (queue)
            {
                if (stopping)
                    return;
                Interlocked.Increment(ref pending);
                queue.Enqueue(action);
                Monitor.Pulse(queue);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0 && !stopping)
                        Monitor.Wait(queue);
                    if (stopping)
                        return;
                    action = queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Interlocked.CompareExchange(ref crash, e, null);
                    Console.Error.WriteLine("The app threw on the main loop: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        T Call<T>(Func<T> function)
        {
            if (thread == null || Thread.CurrentThread == thread || !thread.IsAlive)
                return function();
            var result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            while (!done.Wait(50))
                if (!thread.IsAlive && !done.IsSet)
                    throw new InvalidOperationException("The app is closed.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        // Settled: no queued work, no request in flight, no async handler running unless it waits on an open dialog.
        bool Idle
        {
            get
            {
                lock (dialogs)
                lock (requests)
                    return Volatile.Read(ref pending) == 0 && requests.Count == 0 && (Volatile.Read(ref operations) == 0 || dialogs.Count > 0);
            }
        }

        void WaitSettled()
        {
            if (thread == null || Thread.CurrentThread == thread)
                return;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            for (var quiet = 0; quiet < 3 && thread.IsAlive;)
            {
                Thread.Sleep(5);
                quiet = Idle ? quiet + 1 : 0;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"The app did not settle: {pending} queued, {requests.Count} requests, {operations} async handlers running.");
            }
            var e = Interlocked.Exchange(ref crash, null);
            if (e != null)
                throw new InvalidOperationException("The app threw: " + e.Message, e);
        }

        sealed class Dialog
        {
            public string Title;
            public string Message;
            public string[] Choices;
            public Action<int, string> Close;
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly Screen screen;

            public LoopContext(Screen screen)
            {
                this.screen = screen;
            }

            public override void Post(SendOrPostCallback d, object state) => screen.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => screen.Call(() =>
            {
                d(state);
                return 0;
            });

            public override void OperationStarted() => Interlocked.Increment(ref screen.operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref screen.operations);

            /// <summary>
            /// A copy posts to this same main loop. The base SynchronizationContext instead gives a
            /// new context that posts to the thread pool.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }

        // Keeps the process's HttpClient requests from start to response (or failure), by their logging id.
        sealed class RequestCounter : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                var id = e.Value?.GetType().GetProperty("LoggingRequestId")?.GetValue(e.Value);
                if (id == null)
                    return;
                lock (requests)
                    if (e.Key == "System.Net.Http.Request")
                        requests.Add(id);
                    else
                        requests.Remove(id);
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}

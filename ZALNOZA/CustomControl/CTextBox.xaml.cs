/*
 * A floating-label text box: a title label lies over the entry like a placeholder, then moves up
 * and is resized as a title when the entry has focus or holds text. It moves back when the entry
 * is empty again. Focus and unfocus animate the move over 100 ms. Text changes made from outside
 * snap the label into place without animation. Both paths go through TransitionToTitle and
 * TransitionToPlaceholder, which share LabelTitle and gridbox. Completed is raised when the entry
 * completes and on every unfocus.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA.CustomControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CTextBox : ContentView
    {
        /// <summary>
        /// Default is an empty string. Every change, including one pushed in by a binding, runs
        /// HandleBindingPropertyChangedDelegate so the label position follows the value.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay, propertyChanged: HandleBindingPropertyChangedDelegate);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create("ReturnType", typeof(ReturnType), typeof(CTextBox), ReturnType.Default, BindingMode.OneWay);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(CTextBox), false, BindingMode.OneWay);
        /// <summary>
        /// The coerce step turns a null Keyboard into Keyboard.Default, so the getter never returns
        /// null.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(CTextBox), Keyboard.Default, BindingMode.OneWay,
            coerceValue: (o, v) => {
                return (Keyboard)v ?? Keyboard.Default;
            });

        public static readonly BindableProperty TextTypeProperty = BindableProperty.Create("TextType", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(CTextBox), false, BindingMode.OneWay);
        public static readonly BindableProperty EnabledProperty = BindableProperty.Create("Enabled", typeof(bool), typeof(CTextBox), false, BindingMode.OneWay);
        public static readonly BindableProperty VisibleProperty = BindableProperty.Create("Visible", typeof(bool), typeof(CTextBox), false, BindingMode.OneWay);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Both sizes are 14, so the font-size half of each transition ends at the size it started
        /// from. _topMargin lifts the label 30 units above its placeholder row.
        /// </summary>
        int _placeholderFontSize = 14;
        int _titleFontSize = 14;
        int _topMargin = -30;
        /// <summary>
        /// Runs only while the entry is unfocused, so it does not fight the animated focus
        /// handlers. Both branches apply the same rule. For example, "12" snaps the label to the
        /// title position, while "" or null snaps it back to the placeholder position. Neither
        /// branch animates.
        /// </summary>
        private static async void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            var textBox = bindable as CTextBox;
            
            if(!textBox.EntryField.IsFocused)             
            {
                if (textBox.EntryField.Keyboard == Keyboard.Numeric)
                {
                    if (!string.IsNullOrEmpty((string)newValue))
                    {
                        await textBox.TransitionToTitle(false);
                    }
                    else
                    {
                        await textBox.TransitionToPlaceholder(false);
                    }
                }
                else if (!string.IsNullOrEmpty((string)newValue))
                {
                    await textBox.TransitionToTitle(false);
                }
                else
                {
                    await textBox.TransitionToPlaceholder(false);
                }
            }
        }
        
        
        /* --- Bindable Properties As Properties --- */
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string MaxLength
        {
            get { return (string)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }

        }

        public string TextType
        {
            get { return (string)GetValue(TextTypeProperty); }
            set { SetValue(TextTypeProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string FontSize
        {
            get { return (string)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public ReturnType ReturnType
        {
            get { return (ReturnType)GetValue(ReturnTypeProperty); }
            set { SetValue(ReturnTypeProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        /* --- Events --- */
        public event EventHandler Completed;
        /* --- Methods --- */
        public CTextBox()
        {
           

            InitializeComponent();
            // Starts in the placeholder position; TranslationX 10 matches the x offset that
            // TransitionToPlaceholder restores.
            LabelTitle.TranslationX = 10;
            LabelTitle.FontSize = _placeholderFontSize;
        }

        /// <summary>
        /// Sends focus to the inner entry only when the control is enabled, so a disabled box does
        /// not open the keyboard.
        /// </summary>
        public void Focus()
        {
            if (this.IsEnabled)
            {
                EntryField.Focus();
            }
        }
        /// <summary>
        /// Animates to the title only when the box is empty. With text present, the label is
        /// already in the title position from the Text callback.
        /// </summary>
        private async void Handle_Focused(object sender, FocusEventArgs e)
        {
            

            if (TextType == "N")
            {
                if (string.IsNullOrEmpty(Text))
                {
                    await TransitionToTitle(true);
                }
            }
            else if (string.IsNullOrEmpty(Text))
            {
                await TransitionToTitle(true);
            }
        }

        /// <summary>
        /// Each path raises Completed exactly once. When the box is empty, the label is animated
        /// back before the event fires, so handlers see the final layout.
        /// </summary>
        private async void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            if (TextType == "N")
            {
                if (string.IsNullOrEmpty(Text))
                {
                    await TransitionToPlaceholder(true);
                    Completed?.Invoke(this, e);
                    return;
                }
            }
            else if (string.IsNullOrEmpty(Text))
            {
                
                await TransitionToPlaceholder(true);
                Completed?.Invoke(this, e);
                return;
            }
            Completed?.Invoke(this, e);
        }

        /// <summary>
        /// The animated path sets the grid margin first. It then moves the label to (0, -30) and
        /// changes its size at the same time, awaiting both. The unanimated path sets the same end
        /// values directly.
        /// </summary>
        async Task TransitionToTitle(bool animated)
        {
            if (animated)
            {
                
                gridbox.Margin = new Thickness(0, 5);

                Task translateTask = LabelTitle.TranslateTo(0, _topMargin, 100);
                Task fontTask = SizeTo(_titleFontSize);
                await Task.WhenAll(new[] { translateTask, fontTask });
            }
            else
            {
               

                LabelTitle.TranslationX = 0;
                LabelTitle.TranslationY = _topMargin;
                LabelTitle.FontSize = _titleFontSize;
                gridbox.Margin = new Thickness(0, 5);

            }
        }

        /// <summary>
        /// This reverses TransitionToTitle. The margin is cleared only after both animations
        /// finish, so the row keeps its space while the label slides down to (10, 0).
        /// </summary>
        async Task TransitionToPlaceholder(bool animated)
        {
            if (animated)
            {
                Task translateTask = LabelTitle.TranslateTo(10, 0, 100);
                Task fontTask = SizeTo(_placeholderFontSize);
                await Task.WhenAll(new[] { translateTask, fontTask });
                gridbox.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                
                LabelTitle.TranslationX = 10;
                LabelTitle.TranslationY = 0;
                LabelTitle.FontSize = _placeholderFontSize;
                gridbox.Margin = new Thickness(0, 0, 0, 0);

            }
        }

        /// <summary>
        /// Tapping the control focuses the entry when enabled, the same guard as Focus, so taps on
        /// the label also open editing.
        /// </summary>
        private void Handle_Tapped(object sender, EventArgs e)
        {
            if (this.IsEnabled)
            {
                EntryField.Focus();
            }
        }

        /// <summary>
        /// Wraps the callback-based Animate in a Task, so callers can await it alongside
        /// TranslateTo.
        /// </summary>
        private Task SizeTo(int fontSize)
        {

            var tcs = new TaskCompletionSource<bool>();

            // Steps every 5 ms for 100 ms with linear easing from the current size to fontSize.
            // The finished callback passes the cancelled flag c as the task result. Starting
            // another "invis" animation on the label ends the running one.
            LabelTitle.Animate("invis", input => LabelTitle.FontSize = input, LabelTitle.FontSize, fontSize, 5, 100, Easing.Linear, (v, c) => tcs.SetResult(c));
            return tcs.Task;
        }

        /// <summary>
        /// Relays the inner entry's completion as this control's Completed, passing the same event
        /// args.
        /// </summary>
        void Handle_Completed(object sender, EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        /// <summary>
        /// The base call runs first so the normal property notification still happens. IsEnabled is
        /// then copied to the entry; the separate Enabled bindable property is not forwarded here.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "IsEnabled":

                    EntryField.IsEnabled = this.IsEnabled;

                    break;

            }

        }
    }
}

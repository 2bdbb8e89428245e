// Stand-in for Xamarin.Forms: the device (platform, main-thread calls, timers, named sizes) and the dependency service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action) => Screen.Post(action);

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Screen.StartTimer(interval, callback);

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Caption: return 12;
                case NamedSize.Body:
                case NamedSize.Subtitle: return 16;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }
    }

    public static class DependencyService
    {
        static readonly List<KeyValuePair<Type, Type>> registrations = new List<KeyValuePair<Type, Type>>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => r.Key == typeof(T));
                registrations.Add(new KeyValuePair<Type, Type>(typeof(T), typeof(TImpl)));
                instances.Remove(typeof(TImpl));
            }
        }

        // The one instance of the type registered for T (or of a registered type that implements T); null when none is.
        public static T Get<T>() where T : class
        {
            lock (registrations)
            {
                var type = registrations.Where(r => r.Key == typeof(T)).Select(r => r.Value).FirstOrDefault()
                    ?? registrations.Select(r => r.Value).FirstOrDefault(typeof(T).IsAssignableFrom);
                if (type == null)
                    return null;
                if (!instances.TryGetValue(type, out var instance))
                    instances[type] = instance = Activator.CreateInstance(type);
                return (T)instance;
            }
        }
    }
}

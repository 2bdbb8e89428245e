// Stand-in for Xamarin.Forms: the device (platform, main-thread calls, timers) and the dependency service.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        /// <summary>
        /// Always Android in this stub, unlike Xamarin.Forms, which gives the platform the app is
        /// actually running on.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action) => Screen.Post(action);

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Screen.StartTimer(interval, callback);
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> registrations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (registrations)
            {
                registrations[typeof(T)] = typeof(TImpl);
                instances.Remove(typeof(TImpl));
            }
        }

        // The one instance of the type registered for T; null when none is.
        public static T Get<T>() where T : class
        {
            lock (registrations)
            {
                if (!registrations.TryGetValue(typeof(T), out var type))
                    return null;
                if (!instances.TryGetValue(type, out var instance))
                    instances[type] = instance = Activator.CreateInstance(type);
                return (T)instance;
            }
        }
    }
}

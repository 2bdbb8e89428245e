// Stand-in for the Android head's MainActivity: it loads the app on the text screen instead of a phone.
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using ZALNOZA.Services;

namespace ZALNOZA.Droid
{
    public class MainActivity
    {
        public static void Main(string[] args)
        {
            var screen = new Screen(Console.Out);
            screen.Start(LoadApplication);
            screen.RunConsole(Console.In, Console.Out);
        }

        // What OnCreate does before LoadApplication: every HttpClient of the process goes through the server
        // replacement, and the platform services are registered.
        public static Application LoadApplication()
        {
            HttpClient.DefaultProxy = new WebProxy(Environment.GetEnvironmentVariable("ZALNOZA_SERVER") ?? "http://127.0.0.1:5080");
            // The services are registered before App is created, so pages can resolve them as they
            // load.
            DependencyService.Register<IMessage, MessageAndroid>();
            DependencyService.Register<ICloseApplication, CloseApplicationAndroid>();
            DependencyService.Register<IDownload, DownloadAndroid>();
            DependencyService.Register<IShareImage, ShareImageAndroid>();
            DependencyService.Register<IToPdfService, ToPdfServiceAndroid>();
            return new App();
        }
    }
}

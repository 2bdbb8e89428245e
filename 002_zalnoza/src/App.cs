using System;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALNOZA {
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new ctl_login();
        }

        protected override void OnStart()
        {
            MainPage = new ctl_login();
        }

        protected override void OnSleep()
        {
            
        }

        protected override void OnResume()
        {
            
        }

        private async void App_OnResume(object sender, EventArgs e)
        {
            try
            {
                if (pm != "A") return;
                if (pLogin)
                {
                    pDeviceTkn = await SecureStorage.GetAsync("devicetkn");
                    GenerateLogin();
                }
            }
            catch (Exception x)
            {
                await Current.MainPage.DisplayAlert("Error", x.Message, "OK");
                Current.MainPage = new ctl_login();
            }
        }



    }
}

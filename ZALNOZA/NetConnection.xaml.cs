/*
 * A page that offers a retry while offline: its button and the hardware back button each call
 * App.ChkConnection and, on success, replace the app's whole main page with a new MainPage.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetConnection : ContentPage
    {
        Page cPage;
        public NetConnection ()
        {
            
            InitializeComponent ();
        }

        public NetConnection(Page tPage)
        {
            InitializeComponent();
            cPage = tPage;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (App.ChkConnection())
            {
                Application.Current.MainPage = new MainPage();
            }
            
        }

        protected override bool OnBackButtonPressed()
        {
            if (App.ChkConnection())
            {
                Application.Current.MainPage = new MainPage();
                // True tells the platform the back press was handled, so its default back action
                // does not also run.
                return true;
            }
            // While still offline, false leaves the back press to the platform's default handling.
            return false;
            
        }
        
    }
}

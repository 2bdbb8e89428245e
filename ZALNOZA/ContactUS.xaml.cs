/*
 * Shows company contact details and a cart count for this device on a Xamarin.Forms page. Each
 * time the page appears it shows a busy overlay and starts two independent requests keyed by
 * App.pDeviceId: one sets the cart badge, and the other fills the contact labels and the stored
 * call number, then hides the overlay. Tap handlers use the loaded data to dial or open the
 * website, or navigate to the cart, back, or the dashboard. Request and launch failures are
 * swallowed silently.
 */
using System;
using System.Net.Http;
using FFImageLoading.Forms;
using ZALNOZA;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using System.Collections.Generic;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUS : ContentPage
    {
        /// <summary>
        /// Shared by the Cart, Back and Home handlers: set before navigating and cleared after, so
        /// repeated taps during an awaited transition return early.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Stays null until GetData succeeds, so tapping Call before then passes null to the
        /// dialer.
        /// </summary>
        string callno;
        public ContactUS()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Only GetData hides this overlay, on both success and failure; GetCart never touches
            // it.
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            // Both methods are async void, so each returns at its first await and the two requests
            // run concurrently with no guaranteed completion order.
            GetCart();
            GetData();
            base.OnAppearing();
        }

        private async void GetCart()
        {
            try
            {
                // Hidden first so a count from an earlier appearance is not left showing if this
                // request fails.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                string cartUrlPath = "unid=" + App.pDeviceId;
                string cartResponse = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + cartUrlPath);
                List<Dictionary<string, object>> cartMyObj = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(cartResponse);

                // Reads CNT from the first row; for example, a response of [{"CNT":"3"}] shows
                // "3". An empty list, a missing key or a non-numeric value throws into the catch,
                // which leaves the badge hidden.
                var Count = short.Parse(cartMyObj[0]["CNT"].ToString());
                if (Count != 0)
                {
                    cart.Text = Count.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private async void GetData()
        {
            try
            {
                HttpClient client = new HttpClient();
                string compUrlPath = "http://203.0.113.10/JM//getCDet.aspx?unid=" + App.pDeviceId;
                string compResponse = await client.GetStringAsync(compUrlPath);
                List<Dictionary<string, object>> compList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(compResponse);

                // Only the first row is used; a missing key throws partway through, leaving
                // earlier labels filled and later ones unchanged.
                compname.Text = compList[0]["COMPNAME"].ToString();
                addr.Text = compList[0]["CONTACT"].ToString();
                telno.Text = compList[0]["TELNO1"].ToString();
                mobno.Text = compList[0]["MOBNO"].ToString();
                email.Text = compList[0]["EMAIL"].ToString();
                web.Text = compList[0]["WEB"].ToString();
                callno = compList[0]["CALLNO"].ToString();
                facebook.Text = compList[0]["FBID"].ToString();
                insta.Text = compList[0]["INSTAID"].ToString();

                activityIndicator.IsRunning = false;
                popup.IsVisible = false;                
            }
            catch (Exception)
            {
                // The overlay is still hidden on failure, so the page stays usable with whatever
                // labels were set.
                activityIndicator.IsRunning = false;
                popup.IsVisible = false;
                return;
            }
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            // Passing false opens the cart modal without animation.
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        private async void Back_Tapped(Object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }

        //Call Now in Contact Us
        private void OnCall_Tapped(Object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open(callno);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        //Browsing Website in Contact Us
        private async void OnWeb_Tapped(Object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync("https://" + web.Text, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = Xamarin.Forms.Color.AliceBlue,
                    PreferredControlColor = Xamarin.Forms.Color.Violet
                });
            }
            catch (Exception)
            {
            }
        }

        private void Home_Clicked(Object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            // Replaces the whole main page with a new Dashboard instead of popping modals; this
            // runs synchronously, so the flag is reset at once.
            App.Current.MainPage = new Dashboard();
            isTap = false;
        }

    }
}

/*
 * Lists dispatch summaries for the current device and shows a cart-count badge. The constructor
 * shows a loading overlay and starts the summary fetch without awaiting it, so the overlay is
 * cleared only when that fetch ends, whether it succeeds or fails. Each time the page appears, the
 * cart count is fetched again. The four navigation handlers share one flag, so a tap made while a
 * navigation is still running is ignored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dispatch : ContentPage
    {
        /// <summary>
        /// Set while a handler navigates and cleared when the navigation completes, so repeated
        /// taps cannot push or pop pages twice.
        /// </summary>
        bool isTap;
        public Dispatch()
        {
            InitializeComponent();
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            GetDispatch();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the badge is refreshed after returning from a pushed
            // page such as the cart.
            GetCart();
            base.OnAppearing();
        }

        async void GetCart()
        {
            try
            {
                // Hidden up front, so a failed request or parse falls into the empty catch and
                // leaves the badge hidden.
                fcart.IsVisible = false;
                HttpClient _client ;
                _client = new HttpClient();
                var url = "http://203.0.113.10/JM/getCart.aspx?";
                var urltxt = "unid=" + App.pDeviceId;
                var uri = url + urltxt;
                var content = await _client.GetStringAsync(uri);
                var rs_json = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(content);
                // Reads the CNT value of the first row, so a reply of [{"CNT":3}] shows "3". An
                // empty array or a missing key throws, which is caught and leaves the badge
                // hidden.
                short cnt = short.Parse(rs_json[0]["CNT"].ToString());
                if(cnt != 0)
                {
                    cart.Text = cnt.ToString();
                    fcart.IsVisible = true;
                    return;
                }
                fcart.IsVisible = false;
            }
            catch (Exception)
            {
            }
        }

        async void GetDispatch()
        {
            try
            {
                HttpClient _client;
                _client = new HttpClient();
                var url = "http://203.0.113.10/JM//getDispatch.aspx?";
                var urltxt = "unid=" + App.pDeviceId;
                urltxt += "&option=summary";
                var uri = url + urltxt;
                var content = await _client.GetStringAsync(uri);
                var rs_json = JsonConvert.DeserializeObject<List<DispDet>>(content);
                // An empty list hides the list and shows the nocart placeholder instead.
                if (rs_json.LongCount() != 0)
                {
                    lstDisp.ItemsSource = rs_json;
                    lstDisp.IsVisible = true;
                    nocart.IsVisible = false;
                }
                else
                {
                    lstDisp.IsVisible = false;
                    nocart.IsVisible = true;
                }
            }
            catch (Exception)
            {
            }
            // Placed after the try/catch, so the loading overlay is cleared even when the request
            // or deserialization throws.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }

        async void Cart_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        async void LstDisp_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (isTap) return;
            isTap = true;
            var sel = e.Item as DispDet;
            // Passes the tapped row's VCHKEY and VCHNO to the detail page.
            await Navigation.PushAsync(new DispatchDetail(sel.VCHKEY,sel.VCHNO));
            isTap = false;
        }

        void Home_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            // Replaces the root page rather than popping, which drops the whole navigation stack.
            // The flag is reset at once because nothing is awaited.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

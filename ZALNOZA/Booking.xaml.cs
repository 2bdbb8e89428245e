/*
 * Shows this device's booking summaries, or custom-order summaries when constructed with "C", and
 * keeps a cart-count badge current. Both constructors show a loading popup and start GetBooking,
 * which picks the endpoint from cType, fills lstBook or shows nocart, and then closes the popup.
 * OnAppearing refreshes the badge through GetCart. All navigation handlers share one isTap flag,
 * so taps made during a transition are ignored.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Booking : ContentPage {
        /// <summary>
        /// Set before each navigation and cleared afterwards, so repeated taps cannot open several
        /// pages.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Only "C" selects custom orders; it stays null in the parameterless constructor, which
        /// gives the plain booking endpoint.
        /// </summary>
        string cType;

        public Booking()
        {
            InitializeComponent();

            popup.IsVisible = true;
            activityIndicator.IsRunning = true;

            GetBooking();
        }

        public Booking(string rType) {
            InitializeComponent();

            popup.IsVisible = true;
            activityIndicator.IsRunning = true;

            cType = rType;
            title1.Text = (cType == "C") ? "Custom Order Booking" : "Booking";
            GetBooking();
        }

        protected override void OnAppearing() {
            // Runs on every appearance, so the badge updates after returning from the cart page.
            GetCart();
            base.OnAppearing();
        }

        async void GetCart() {
            try {
                // Hidden first, so a failed request or a bad response leaves the badge hidden.
                fcart.IsVisible = false;

                var client = new HttpClient();
                var parameterFull = "unid=" + App.pDeviceId;

                var results = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + parameterFull);
                var items = JsonConvert.DeserializeObject<List<Dictionary<string,object>>>(results);
                // Reads CNT from the first row; an empty list or an unparsable value throws, and
                // the catch swallows it.
                var cnt = short.Parse(items[0]["CNT"].ToString());

                if (cnt != 0) {
                    cart.Text = cnt.ToString();
                    fcart.IsVisible = true;
                } else {
                    fcart.IsVisible = false;
                }
            } catch (Exception) { }
        }

        async void GetBooking() {
            try {
                var client = new HttpClient();
                var parameterFull = "unid=" + App.pDeviceId;
                parameterFull += "&option=summary";

                // For example, cType "C" gives getCustomOrder.aspx?unid=<device>&option=summary.
                var pUrl = "http://203.0.113.10/JM/" + ((cType== "C")? "getCustomOrder.aspx":"getBooking.aspx") + "?" + parameterFull;

                var results = await client.GetStringAsync(pUrl);
                var items = JsonConvert.DeserializeObject<List<BookDet>>(results);

                if (items.LongCount() != 0) {
                    lstBook.ItemsSource = items;
                    lstBook.IsVisible = true;
                    nocart.IsVisible = false;
                } else {
                    lstBook.IsVisible = false;
                    nocart.IsVisible = true;
                }
            } catch (Exception) { }
            // Runs after the catch, so the popup closes even when the request fails.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }


        async void Back_Tapped(object sender, EventArgs e) {
            if (isTap) return;
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }
        async void Cart_Clicked(object sender, EventArgs e) {
            if (isTap) return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }
        async void LstBook_ItemTapped(object sender, ItemTappedEventArgs e) {
            if (isTap) return;
            isTap = true;

            var item = e.Item as BookDet;
            await Navigation.PushAsync(new BookDetail(cType, item.BILLDATE, item.BDATE));

            isTap = false;
        }
        void Home_Clicked(object sender, EventArgs e) {
            if (isTap) return;
            isTap = true;

            // Replaces the whole main page, discarding this page's modal and navigation stack.
            Application.Current.MainPage = new Dashboard();

            isTap = false;
        }

    }

}

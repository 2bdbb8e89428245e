/*
 * Shows either an about text or a terms text, chosen by a type code and fetched as JSON from a
 * server, next to a cart badge whose count is looked up by device id. Each time the page appears
 * it starts both requests as async void calls that are not awaited, so they finish in any order. A
 * shared isTap flag drops repeated navigation taps while one navigation is pending.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About_TC : ContentPage
    {
        /// <summary>
        /// "A" selects the about content; any other value, including null from the parameterless
        /// constructor, selects the terms content.
        /// </summary>
        string cType;
        bool isTap;

        public About_TC()
        {
            InitializeComponent();
        }

        public About_TC(string type)
        {
            InitializeComponent();
            cType = type;
            title1.Text = type == "A" ? "About Us" : "Terms & Condition";
        }

        protected override void OnAppearing()
        {
            GetCart();
            GetData();
            base.OnAppearing();
        }

        private async void GetCart()
        {
            try
            {
                // Hiding the badge first means a failed request leaves it hidden.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                string par = "unid=" + App.pDeviceId;
                string response = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + par);
                var x = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
                // An empty list, a missing CNT key, or text that is not a number within short
                // range throws here, and the empty catch then leaves the badge hidden.
                short cart = short.Parse(x[0]["CNT"].ToString());
                if (cart != 0)
                {
                    this.cart.Text = cart.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private async void GetData()
        {
            try
            {
                HttpClient client = new HttpClient();
                string response = await client.GetStringAsync("http://203.0.113.10/JM//" + (cType == "A" ? "AboutUs" : "TC") + ".aspx?");
                var x = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
                // Overwrites the placeholder title set in the constructor with the server's
                // SUBJECT.
                title1.Text = x[0]["SUBJECT"].ToString();
                detail.Text = x[0]["MSG"].ToString();
            }
            catch (Exception)
            {

            }
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;

            // Setting the flag before the await makes taps that arrive during the transition
            // return early.
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }

        void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            App.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

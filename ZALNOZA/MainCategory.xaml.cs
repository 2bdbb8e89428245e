/*
 * Shows the main categories for this device and a cart-count badge, both loaded from a web
 * service, and opens a category page or the cart modally. Each time the page appears it reloads
 * the categories and the cart count. The constructor also subscribes to push token refreshes,
 * which store the new token and report it to the server. The shared isTap flag stops a second tap
 * from opening another page while one is still opening, and the back button asks before closing
 * the app.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.PushNotification;
using Xamarin.Essentials;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainCategory : ContentPage
    {
        /// <summary>
        /// Set by both tap handlers before the modal push and cleared once the push completes.
        /// </summary>
        bool isTap = false;
        IList<Tables> _category;

        public MainCategory()
        {
            InitializeComponent();
            
            // The stored username must already be in Properties, because the indexer throws for a
            // missing key.
            Title = Application.Current.Properties[App.pAppName+"_username"].ToString();
            title1.Text = Application.Current.Properties[App.pAppName + "_username"].ToString();
            UpdateRegid();
        }

        void UpdateRegid()
        {
            // The token goes to pRegid on Android and to pApnsid elsewhere, and both values are
            // sent together so the server gets the latest of each.
            CrossPushNotification.Current.OnTokenRefresh += async (s, p) => {

                if (Device.RuntimePlatform == "Android")
                {
                    App.pRegid = p.Token;
                }
                else
                {
                    App.pApnsid = p.Token;
                }
               
                try
                {
                    if (App.ChkConnection())
                    {
                        string url = "unid=" + App.pDeviceId;
                        url = url + "&regid=" + App.pRegid;
                        url = url + "&apnsid=" + App.pApnsid;

                        HttpClient client = new HttpClient();

                        var response = await client.GetStringAsync("http://203.0.113.10/JM//UpdateRegId.aspx?" + url);

                        var result = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
                    }
                }
                catch (Exception ex)
                {
                }
            };
        }


        async void GetCart()
        {
            try
            {
                // The badge stays hidden while loading, so a failed request leaves no stale count
                // showing.
                fcart.IsVisible = false;

                HttpClient client = new HttpClient();

                string url = "unid=" + App.pDeviceId;

                var response = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + url);

                var result = JsonConvert.DeserializeObject<List<Dictionary<string,object>>>(response);
                
                // A response count of "3" shows the badge with 3, and a count of 0 hides it.
                int CNT = short.Parse(result[0]["CNT"].ToString());

                if (CNT != 0)
                {
                    cart.Text = CNT.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception ex)
            { }
        }


        protected override void OnAppearing()
        {
            // Neither call is awaited, so the list and the badge can finish loading in either
            // order.
            GetCategory();

            GetCart();

            base.OnAppearing();
        }


        async void GetCategory()
        {
            try
            {
                HttpClient client = new HttpClient();

                string url = "unid=" + App.pDeviceId;

                url += "&ntype=I";

                var response = await client.GetStringAsync("http://203.0.113.10/JM//getMainCatg.aspx?" + url);

                List<Tables> result = JsonConvert.DeserializeObject<List<Tables>>(response);

                _category = new System.Collections.ObjectModel.ObservableCollection<Tables>(result);

                lstCatg.ItemsSource = result;
            }
            catch (Exception ex)
            { }
        }


        async void LstCatg_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isTap) return;
            isTap = true;

            var catg = e.Item as Tables;

            // Code and name are joined with "`!~", so code 5 and name Fruit give "5`!~Fruit".
            await Navigation.PushModalAsync(new NavigationPage(new Category(catg.CCODE.ToString() + "`!~" + catg.NAME)), false);
            isTap = false;
        }

        async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap) return;

            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }


        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert(App.pTitle, "Do you want to exit?", "Yes", "No");
                if (answer)
                {
                    DependencyService.Get<Services.ICloseApplication>()?.closeApplication();
                }
            });
            // Returning true cancels the default back navigation, so the app closes only when the
            // user answers Yes.
            return true;
        }
    }
}

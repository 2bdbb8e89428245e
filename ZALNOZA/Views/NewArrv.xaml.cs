/*
 * Shows new-arrival subcategories and a cart badge, reloading both from an HTTP service, keyed by
 * the device id, each time the page appears. Subcategories whose code is missing from the
 * "newarrvcode" application property get App.pNewArrColor as background, marking them as not yet
 * opened. Tapping one records its code in that property, saves it and opens a modal Product page.
 * The cart button opens a modal Cart page, and the back button returns to the dashboard home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewArrv : ContentPage
    {
        /// <summary>
        /// Shared by both tap handlers: set before the awaited modal push and cleared after it, so
        /// repeated taps during navigation are ignored.
        /// </summary>
        bool isTap;
     
        private IList<Tables> _category;

        public NewArrv()
        {
            InitializeComponent();
        }
        private async void GetCart()
        {
            try
            {
                // The badge is hidden first, so any failure caught below leaves it hidden.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                string querystring = "unid=" + App.pDeviceId;
                var results = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await client.GetStringAsync("http://203.0.113.10/service/getCart.aspx?" + querystring));
                // Reads the first row's CNT field; an empty result or a non-numeric value throws
                // and is caught.
                var count = Int16.Parse(results[0]["CNT"].ToString());
                if (count != 0)
                {
                    cart.Text = count.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception exp)
            {

            }
        }

        protected override void OnAppearing()
        {
            // Both loaders are async void and run without being awaited, so they finish after
            // base.OnAppearing returns.
            GetCart();
            GetCategory();
            base.OnAppearing();
        }

        private async void GetCategory()
        {
            try
            {
                HttpClient client = new HttpClient();
                string querystring = "unid=" + App.pDeviceId;
                querystring += "&ntype=N";
                querystring += "&category=";
                List<Tables> item = JsonConvert.DeserializeObject<List<Tables>>(await client.GetStringAsync("http://203.0.113.10/service//getSubCategory.aspx?" + querystring));
                var codes = "";
                if (Application.Current.Properties.ContainsKey("newarrvcode"))
                {
                    codes = Application.Current.Properties["newarrvcode"].ToString();
                }
                // Stored codes end with the separator, so "12`!~40`!~" splits into "12", "40" and
                // a trailing empty entry.
                var _sessionCode = codes.Split(new[] { "`!~" }, StringSplitOptions.None).ToList();
                foreach (var ctc in item)
                {
                    if (!_sessionCode.Contains(ctc.CCODE.ToString()))
                    {
                        ctc.BACKCOLOR = App.pNewArrColor;
                    }
                }

                _category = new ObservableCollection<Tables>(item);
                lstCatg.ItemsSource = item;
            }
            catch (Exception exp)
            {
                
            }
        }

        private async void LstCatg_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            var details = e.Item as Tables;
            var codes = "";
            if (Application.Current.Properties.ContainsKey("newarrvcode"))
            {
                codes = Application.Current.Properties["newarrvcode"].ToString();
            }
            if (!string.IsNullOrWhiteSpace(codes))
            {
                // Appends only unseen codes: with "12`!~" stored, tapping 40 gives "12`!~40`!~",
                // while tapping 12 again leaves it unchanged.
                if (!Array.Exists(codes.Split(new[] { "`!~" }, StringSplitOptions.None), s => s.Equals(details.CCODE.ToString())))
                {
                    codes += details.CCODE.ToString() + "`!~";
                }
            }
            else
            {
                // With nothing stored, tapping 40 stores "40`!~".
                codes += details.CCODE.ToString() + "`!~";
            }
            Application.Current.Properties["newarrvcode"] = codes;
            await Application.Current.SavePropertiesAsync();
            details.BACKCOLOR = "";
            // Passes the code and subcategory joined by the same separator, plus the "N" type also
            // sent as ntype when loading.
            await Navigation.PushModalAsync(new NavigationPage(new Product(details.CCODE.ToString() + "`!~" + details.SUBCATG, "N", true)),false);
            isTap = false;
        }
        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()),false);
            isTap = false;
        }

        protected override bool OnBackButtonPressed()
        {
            (((Parent as NavigationPage).Parent as TabbedPage) as Dashboard).ShowHome();
            // Returning true consumes the back press instead of the default navigation.
            return true;
        }
    }
}

/*
 * Shows the subcategories of one category, fetched from a web service, lets the user filter them
 * by name, and shows a cart count badge. The constructor that takes a code parses it, then starts
 * the subcategory load while a popup and spinner are shown. Each time the page appears, it
 * separately requests the cart count for this device. Loaded items are kept in _scategory, so
 * searches filter that copy and rebind the list. Tapping an item opens Product with a code in the
 * same separator format this page parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ZALNOZA

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubCatg : ContentPage
    {

        /// <summary>
        /// Full loaded list; stays null until GetCategory succeeds, and every search filters this
        /// rather than the displayed list.
        /// </summary>
        IList<Tables> _scategory;

        int cCode;

        /// <summary>
        /// Set from the constructor so Back_Tapped removes the page the same way it was pushed,
        /// modally or onto the stack.
        /// </summary>
        bool cModal = false;

        public SubCatg()
        {
            InitializeComponent();
        }

        public SubCatg(string code, bool rModal = false)
        {
            InitializeComponent();

            // Expects "number`!~title", e.g. "12`!~Fruit" gives cCode 12 and title Fruit; a
            // missing title part or a non-numeric number throws here.
            string[] c = code.Split(new string[] { "`!~" }, StringSplitOptions.None);

            cCode = int.Parse(c[0]);

            this.Title = c[1];

            title1.Text = c[1];

            popup.IsVisible = true;

            cModal = rModal;

            activityIndicator.IsRunning = true;

            // Not awaited, so the constructor returns while the request runs; GetCategory hides
            // the popup and spinner when it finishes.
            GetCategory();
        }

        protected override void OnAppearing()
        {
            GetCart();
            base.OnAppearing();
        }

        async void GetCart()
        {
            try
            {
                // Hidden first so the badge only reappears when a request succeeds with a non-zero
                // count; any failure returns with it hidden.
                fcart.IsVisible = false;

                HttpClient httpClient = new HttpClient();
                string url = "unid=" + App.pDeviceId;

                string response = await httpClient.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + url);
                var tables = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
                short cartcnt = short.Parse(tables[0]["CNT"].ToString());
                if (cartcnt != 0)
                {
                    cart.Text = cartcnt.ToString();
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

        async void GetCategory()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                string url = "unid=" + App.pDeviceId;
                url = url + "&ntype=I";
                url = url + "&category=" + cCode.ToString();
                var response = await httpClient.GetStringAsync("http://203.0.113.10/JM//getSubCategory.aspx?" + url);
                var tables = JsonConvert.DeserializeObject<List<Tables>>(response);
                // Kept as a separate collection so filtering in SearchText never loses items that
                // a search has removed from the displayed list.
                _scategory = new ObservableCollection<Tables>(tables);
                lstSCatg.ItemsSource = tables;
            }
            catch (Exception)
            {
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
            // Runs after both success and the error alert, so the loading overlay is cleared
            // either way.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            SearchText(e.NewTextValue);
        }

        public async void SearchText(string searchText = null)
        {
            try
            {
                List<Tables> newList;
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // Case-insensitive match by uppercasing both sides, e.g. "bre" matches
                    // "Bread"; empty or whitespace input restores the full list.
                    newList = _scategory.Where(c => c.SUBCATG.ToUpper().Contains(searchText.ToUpper())).ToList();
                }
                else
                {
                    newList = _scategory.ToList();
                }

                lstSCatg.ItemsSource = newList.ToList();
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.pTitle, ex.Message, "Ok");
            }
        }

        async void LstSCatg_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Tables item = e.Item as Tables;
            // Builds the code in the same "`!~" separator format that the constructor here splits.
            await Navigation.PushAsync(new Product(item.CCODE + "`!~" + item.SUBCATG, "I", false));
        }

        async void Cart_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            if (cModal)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        void Home_Clicked(object sender, EventArgs e)
        {
            // Replaces the whole navigation root instead of popping, discarding every page on the
            // current stack.
            Application.Current.MainPage = new Dashboard();

        }

    }

}

/*
 * Shows one category's items, fetched from a web service and grouped under headings. The
 * code-taking constructor reads the category code and title from its argument, then starts
 * GetCategory. Rows with ORD 1 become items, and the ORD 0 row with the same FAVORDER gives the
 * group heading. Each appearance refreshes the cart badge through GetCart. Search filters the flat
 * _category list, and item taps open SubCatg with the same code-and-title format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ZALNOZA
{
    public partial class Category : ContentPage
    {
        /// <summary>
        /// Shared by all tap and click handlers: it is set before navigating and cleared after, so
        /// a second tap during the await returns early.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Flat copy of every grouped item, used by SearchText; it stays null if GetCategory fails
        /// before filling it.
        /// </summary>
        IList<Tables> _category;
        int cCode;

        public Category()
        {
            InitializeComponent();
            this.Title = Application.Current.Properties[App.pAppName + "_username"].ToString();
            title1.Text = Application.Current.Properties[App.pAppName + "_username"].ToString();
        }
        public Category(string code)
        {
            InitializeComponent();
            this.Title = Application.Current.Properties[App.pAppName + "_username"].ToString();
            title1.Text = Application.Current.Properties[App.pAppName + "_username"].ToString();
            // Example: "12`!~Drinks" gives cCode 12 and title "Drinks"; a missing separator or a
            // non-numeric code makes the lines below throw.
            string[] newString = code.Split(new string[] { "`!~" }, StringSplitOptions.None);
            cCode = Int32.Parse(newString[0]);
            Title = newString[1];
            title1.Text = newString[1];

            // GetCategory is async void, so the constructor returns at once and these indicators
            // stay on until the fetch ends.
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            GetCategory();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so coming back from Cart refreshes the badge.
            GetCart();
            base.OnAppearing();
        }



        async void GetCart()
        {
            try
            {
                // The badge is hidden before the request, so a failed request or parse leaves it
                // hidden.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                var data = "unid=" + App.pDeviceId;
                var getcart = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + data);
                // Reads CNT from the first object of the returned JSON array; Int16.Parse throws
                // above 32767, which also leaves the badge hidden.
                int count = Int16.Parse(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(getcart)[0]["CNT"].ToString());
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
            catch (Exception)
            {

            }
        }

        private async void GetCategory()
        {

            try
            {
                HttpClient client = new HttpClient();


                var data = "unid=" + App.pDeviceId;
                data = data + "&ntype=I";
                data = data + "&mcatg=" + cCode.ToString();

                var category = await client.GetStringAsync("http://203.0.113.10/JM//getCategory.aspx?" + data);
                var _rootobj = JsonConvert.DeserializeObject<List<Tables>>(category);

                _category = new System.Collections.ObjectModel.ObservableCollection<Tables>();
                List<TablesGrp> grouped = new List<TablesGrp>();

                // Example: rows {ORD 0, FAVORDER 1, "Best sellers"} and {ORD 1, FAVORDER 1, "Tea"}
                // give one group headed "Best sellers" holding Tea. Without a heading row,
                // ElementAt(0) throws and the list is not set.
                var getBestS = _rootobj.Where(c => c.FAVORDER == 1 && c.ORD == 1).ToList();
                if (getBestS.Count != 0)
                {
                    TablesGrp sf = new TablesGrp { Heading = _rootobj.Where(c => c.ORD == 0 && c.FAVORDER == 1).ElementAt(0).CATEGORY };
                    foreach (var fv in getBestS)
                    {
                        sf.Add(fv);
                        _category.Add(fv);
                    }
                    grouped.Add(sf);
                }

                // The same for FAVORDER 2; rows with any other FAVORDER are not shown.
                var getBestT = _rootobj.Where(c => c.FAVORDER == 2 && c.ORD == 1).ToList();
                if (getBestT.Count != 0)
                {
                    TablesGrp tr = new TablesGrp { Heading = _rootobj.Where(c => c.ORD == 0 && c.FAVORDER == 2).ElementAt(0).CATEGORY };
                    foreach (var fv in getBestT)
                    {
                        tr.Add(fv);
                        _category.Add(fv);
                    }
                    grouped.Add(tr);
                }

                lstCatg.ItemsSource = grouped;

            }
            catch (Exception)
            {
            }
            // Reached after success or a caught failure, so the indicator always stops.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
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
                    // Both sides are upper-cased, so matching ignores case; blank or
                    // whitespace-only text shows every item.
                    newList = _category.Where(c => c.CATEGORY.ToUpper().Contains(searchText.ToUpper())).ToList();
                }
                else
                {
                    newList = _category.ToList();
                }
                // Replaces the grouped source with a flat list, so group headings disappear while
                // searching.
                lstCatg.ItemsSource = newList.ToList();
            }
            catch (Exception e)
            {
                await DisplayAlert(App.pTitle, e.Message, "Ok");
            }
        }

        private async void LstCatg_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isTap)
                return;
            isTap = true;

            var item = e.Item as Tables;
            // Rows with ORD 0 do nothing when tapped.
            if (item.ORD != 0)
            {
                // Builds the argument in the code, "`!~", name format that the constructor above
                // also splits.
                await Navigation.PushAsync(new SubCatg(item.CCODE.ToString() + "`!~" + item.CATEGORY, false));
            }
            isTap = false;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        private void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;

            // Replaces the whole main page, dropping this page's navigation stack.
            Application.Current.MainPage = new Dashboard();

            isTap = false;
        }

    }
}

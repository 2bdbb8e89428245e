/*
 * Shows the products of one subcategory, fetched as JSON from a remote list endpoint for this
 * device. The constructor splits its code argument into a numeric subcategory and a title, then
 * picks a mode. Type "N" loads a grouped list of new arrivals followed by related products; any
 * other type loads a flat list that can be searched. Each product gets an image list built from
 * its main image plus up to three flagged extras, and a cart badge is refreshed on each
 * appearance. App.pKey remembers the last tapped product so the flat list can scroll back to it,
 * and the shared isTap flag drops taps while a navigation is awaited.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace ZALNOZA
{
    public partial class Product : ContentPage
    {
        /// <summary>
        /// Set before an awaited navigation and cleared after it, so taps arriving in between
        /// return early instead of pushing a second page.
        /// </summary>
        private Boolean isTap = false;
        /// <summary>
        /// The full flat list from GetProduct. SearchText filters from it and the detail page
        /// receives it, so it stays unfiltered while the list's ItemsSource changes.
        /// </summary>
        IList<ProductDet> _product;
        int cCode;
        string cType = "";
        /// <summary>
        /// Chooses between PopModalAsync and PopAsync in Back_Tapped.
        /// </summary>
        bool cModal = false;
        public Product()
        {
            InitializeComponent();
            // Clearing the key means OnAppearing will not scroll to a product tapped on another
            // instance of this page.
            App.pKey = "";
        }
        public Product(string code, string rType, Boolean rModal = false)
        {
            InitializeComponent();
            App.pKey = "";
            // The code is expected as "number`!~title". For example, "12`!~Shoes" gives cCode 12
            // and the title "Shoes". Without the separator, c[1] throws, and a non-numeric first
            // part makes int.Parse throw.
            string[] c = code.Split(new[] { "`!~" }, StringSplitOptions.None);
            cCode =int.Parse(c[0]);
            Title = c[1];
            title1.Text = c[1];
            cType = rType;
            cModal = rModal;
            // The popup and spinner stay up until GetProduct or GetRelated hides them after its
            // try block, which happens whether or not the load succeeded.
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            if (cType == "N")
            {
                lstProduct.IsVisible = false;
                lstrelated.IsVisible = true;
                // GetRelated is async void, so the constructor returns before any data arrives.
                GetRelated();
                searchbar.IsVisible = false;
            }
            else
            {
                lstrelated.IsVisible = false;
                lstProduct.IsVisible = true;
                searchbar.IsVisible = true;
                GetProduct();
            }
        }


        async void GetCart()
        {
            try
            {
                // Hidden first so an old count is not shown while the request is pending. Any
                // failure leaves the badge hidden.
                fcart.IsVisible = false;
                HttpClient _client = new HttpClient();
                string uri = "unid=" + App.pDeviceId;
                var con = await _client.GetStringAsync("http://203.0.113.10/PELTEFEN/getCart.aspx?" + uri);
                List<Dictionary<string, object>> posts = new List<Dictionary<string, object>>();
                posts = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(con);
                // Reads CNT from the first row. A value of "3" shows a badge reading 3, and "0"
                // hides it.
                Int16 con1 = Int16.Parse(posts[0]["CNT"].ToString());
                if (con1 != 0)
                {
                    cart.Text = con1.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception ex) { }
        }
        protected override void OnAppearing()
        {
            // Not awaited, so base.OnAppearing runs before the count comes back.
            GetCart();
            // The ItemsSource check limits scrolling to an already loaded flat list; in "N" mode
            // lstProduct never gets a source. On return from the detail page, the tapped product
            // is scrolled to the top. ElementAt(0) throws if the code is not in _product.
            if (!string.IsNullOrWhiteSpace(App.pKey) && lstProduct.ItemsSource != null)
            {
                var sel = _product.Where(c => c.PRD_CODE == App.pKey).ElementAt(0);
                lstProduct.ScrollTo(sel, ScrollToPosition.Start, false);
            }
            base.OnAppearing();
        }
        async void GetProduct()
        {
            try
            {
                HttpClient _client = new HttpClient();
                string uri = "unid=" + App.pDeviceId;
                // The query carries the device id, page type and subcategory.
                uri = uri + "&ntype=" + cType;
                uri = uri + "&subcatg=" + cCode;
                var prd = await _client.GetStringAsync("http://203.0.113.10/PELTEFEN//getPrdList.aspx?" + uri);
                var prd1 = JsonConvert.DeserializeObject<List<ProductDet>>(prd);
                // Wraps the same ProductDet objects as prd1, so the PIMG lists set through
                // _product also appear on the items bound at the end.
                _product = new ObservableCollection<ProductDet>(prd1);
                foreach (ProductDet prd2 in _product)
                {
                    var imglst = new List<PrdImg>();
                    // Only the main image gets PRD_CODE1. Extras get the suffixes _1 to _3. For
                    // example, product "A7" with IMGYESNO1 and IMGYESNO3 nonzero yields images A7,
                    // A7_1 and A7_3.
                    imglst.Add(new PrdImg { PRD_IMG = prd2.IMG, PRD_CODE = prd2.PRD_CODE, PRD_CODE1 = prd2.PRD_CODE });
                    if (prd2.IMGYESNO1 != 0)
                    {
                        imglst.Add(new PrdImg { PRD_IMG = prd2.IMG1, PRD_CODE = prd2.PRD_CODE + "_1" });
                    }
                    if (prd2.IMGYESNO2 != 0)
                    {
                        imglst.Add(new PrdImg { PRD_IMG = prd2.IMG2, PRD_CODE = prd2.PRD_CODE + "_2" });
                    }
                    if (prd2.IMGYESNO3 != 0)
                    {
                        imglst.Add(new PrdImg { PRD_IMG = prd2.IMG3, PRD_CODE = prd2.PRD_CODE + "_3" });
                    }
                    prd2.PIMG = imglst;
                }
                lstProduct.ItemsSource = prd1;
            }
            catch (Exception ex){ }
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }
        async void GetRelated()
        {
            try
            {
                HttpClient _client = new HttpClient();
                string uri = "unid=" + App.pDeviceId;
                uri = uri + "&ntype=" + cType;
                uri = uri + "&subcatg=" + cCode;
                // The first request uses the page's type. Related products are requested only when
                // this list is non-empty; otherwise lstrelated gets no source at all.
                var prd = await _client.GetStringAsync("http://203.0.113.10/PELTEFEN//getPrdList.aspx?" + uri);
                var prd1 = JsonConvert.DeserializeObject<List<ProductDet>>(prd);
                if (prd1.LongCount() != 0) //New Arrivals
                {
                    var prdGrpList = new List<ProductDetGrp>();
                    ProductDetGrp newarv = new ProductDetGrp();
                    newarv.Heading = "New Arrivals"; newarv.HeadType = 1;
                    var y = "";
                    // This stored property holds the codes already opened from this list, each
                    // followed by the `!~ separator. Products not found in it are highlighted with
                    // App.pNewArrColor.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("newarvpcode"))
                    {
                        y = Application.Current.Properties["newarvpcode"].ToString();
                    }
                    // When the property is missing, y is "" and the split yields [""], so every
                    // product with a non-empty code is highlighted.
                    List<string> x2 = y.Split(new[] { "`!~" }, StringSplitOptions.None).ToList();
                    foreach (ProductDet prd2 in prd1)
                    {
                        if (!x2.Contains(prd2.PRD_CODE))
                        {
                            prd2.BACKCOLOR = App.pNewArrColor;
                        }
                    }
                    foreach (ProductDet prd2 in prd1)
                    {
                        var imglst = new List<PrdImg>();
                        imglst.Add(new PrdImg { PRD_IMG = prd2.IMG, PRD_CODE = prd2.PRD_CODE, PRD_CODE1 = prd2.PRD_CODE });
                        if (prd2.IMGYESNO1 != 0)
                        {
                            imglst.Add(new PrdImg { PRD_IMG = prd2.IMG1, PRD_CODE = prd2.PRD_CODE + "_1" });
                        }
                        if (prd2.IMGYESNO2 != 0)
                        {
                            imglst.Add(new PrdImg { PRD_IMG = prd2.IMG2, PRD_CODE = prd2.PRD_CODE + "_2" });
                        }
                        if (prd2.IMGYESNO3 != 0)
                        {
                            imglst.Add(new PrdImg { PRD_IMG = prd2.IMG3, PRD_CODE = prd2.PRD_CODE + "_3" });
                        }
                        prd2.PIMG = imglst;
                        // SEARCHORD is set to match the group's HeadType: 1 for new arrivals, 2
                        // for related. Lstrelated_ItemTapped uses it to find the group a tapped
                        // item came from.
                        prd2.SEARCHORD = 1;
                        newarv.Add(prd2);
                    }
                    prdGrpList.Add(newarv);
                    //Related Products
                    uri = "unid=" + App.pDeviceId;
                    // Reuses the same client and subcategory, but with the fixed type R.
                    uri = uri + "&ntype=R";
                    uri = uri + "&subcatg=" + cCode;
                    prd = await _client.GetStringAsync("http://203.0.113.10/PELTEFEN//getPrdList.aspx?" + uri);
                    prd1 = JsonConvert.DeserializeObject<List<ProductDet>>(prd);
                    if (prd1.LongCount() != 0)
                    {
                        ProductDetGrp rlt = new ProductDetGrp();
                        rlt.Heading = "Related Products";
                        rlt.HeadType = 2;
                        foreach (ProductDet prd2 in prd1)
                        {
                            var imglst = new List<PrdImg>();
                            imglst.Add(new PrdImg { PRD_IMG = prd2.IMG, PRD_CODE = prd2.PRD_CODE, PRD_CODE1 = prd2.PRD_CODE });
                            if (prd2.IMGYESNO1 != 0)
                            {
                                imglst.Add(new PrdImg { PRD_IMG = prd2.IMG1, PRD_CODE = prd2.PRD_CODE + "_1" });
                            }
                            if (prd2.IMGYESNO2 != 0)
                            {
                                imglst.Add(new PrdImg { PRD_IMG = prd2.IMG2, PRD_CODE = prd2.PRD_CODE + "_2" });
                            }
                            if (prd2.IMGYESNO3 != 0)
                            {
                                imglst.Add(new PrdImg { PRD_IMG = prd2.IMG3, PRD_CODE = prd2.PRD_CODE + "_3" });
                            }
                            prd2.PIMG = imglst;
                            prd2.SEARCHORD = 2;
                            rlt.Add(prd2);
                        }
                        prdGrpList.Add(rlt);
                    }
                    lstrelated.IsVisible = true;
                    lstrelated.ItemsSource = prdGrpList;
                }
            }
            catch (Exception ex) {}
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchText(e.NewTextValue);
        }
        /// <summary>
        /// Matches PRD_NAME case-insensitively as a substring, so "sh" matches "Shoes"; blank text
        /// restores the full list. If _product was never loaded, or a name is null, the exception
        /// message is shown in an alert.
        /// </summary>
        public async void SearchText(string searchText = null)
        {
            try
            {
                List<ProductDet> aa;
                if (!string.IsNullOrWhiteSpace(searchText))
                    aa = _product.Where(c => c.PRD_NAME.ToUpper().Contains(searchText.ToUpper())).ToList();
                else
                    aa = _product.ToList();

                lstProduct.ItemsSource = aa;
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.pTitle, ex.Message, "Ok");
            }
        }
        async private void LstProduct_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isTap) return; isTap = true;
            var prdlist = e.Item as ProductDet;
            // Stored so OnAppearing can scroll back here. The detail page gets the whole
            // unfiltered _product, not the filtered list on screen.
            App.pKey = prdlist.PRD_CODE;
            await Navigation.PushAsync(new PDetail(prdlist.PRD_CODE,prdlist.PRD_NAME, cCode, _product, rType: ""));
            isTap = false;
        }
        /// <summary>
        /// Records the tapped code in the stored opened list and saves it before navigating, so the
        /// next GetRelated no longer highlights the product. Clearing BACKCOLOR removes the
        /// highlight on the current list.
        /// </summary>
        async private void Lstrelated_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var prd = lstrelated.ItemsSource as List<ProductDetGrp>;
            var details = e.Item as ProductDet;
            var x1 = "";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("newarvpcode"))
            {
                x1 = Application.Current.Properties["newarvpcode"].ToString();
            }
            if (!string.IsNullOrWhiteSpace(x1))
            {
                // Appends only codes not already present. For example, stored "A1`!~" splits into
                // ["A1", ""], and tapping A2 makes it "A1`!~A2`!~".
                if (!Array.Exists(x1.Split(new[] { "`!~" }, StringSplitOptions.None), s => s.Equals(details.PRD_CODE)))
                {
                    x1 = x1 + details.PRD_CODE + "`!~";
                }
            }
            else
            {
                x1 = x1 + details.PRD_CODE + "`!~";
            }
            Xamarin.Forms.Application.Current.Properties["newarvpcode"] = x1;
            await Application.Current.SavePropertiesAsync();

            details.BACKCOLOR = "";
            // Picks the group whose HeadType equals the item's SEARCHORD and passes that group's
            // items to the detail page. rType is "N" only for new arrivals.
            IList<ProductDet> prd1 = prd.Where(c => c.HeadType == details.SEARCHORD).ToList().ElementAt(0).detail;

            if (isTap) return; isTap = true;
            await Navigation.PushAsync(new PDetail(details.PRD_CODE, details.PRD_NAME, cCode, prd1, rType: (details.SEARCHORD == 1 ? "N" : "")));
            isTap = false;
        }
        async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap) return; isTap = true;
            // The cart is wrapped in a NavigationPage so it has its own navigation stack while
            // shown modally.
            await this.Navigation.PushModalAsync(new NavigationPage(new Cart()),false);
            isTap = false;
        }
        async void Back_Tapped(object sender, EventArgs e)
        {
            // cModal comes from the constructor and must match how this page was shown, since
            // popping the other stack would not remove it.
            if (cModal)
            {
                if (isTap) return; isTap = true;
                await Navigation.PopModalAsync();
                isTap = false;
            }
            else
            {
                if (isTap) return; isTap = true;
                await Navigation.PopAsync();
                isTap = false;
            }
        }
        void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap) return; isTap = true;
            // Replacing MainPage discards the whole navigation stack. Nothing is awaited here, so
            // isTap is reset straight away.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

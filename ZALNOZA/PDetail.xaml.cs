/*
 * Shows a swipeable carousel of product cards, each with its own picture gallery, plus a
 * specification panel and a booking panel, and talks to a web API through HTTP GET requests that
 * carry the device id as "unid". Each constructor stores the requested product code and calls
 * GetProduct. GetProduct either fetches products by search text or uses a list handed in, binds it
 * to cview, and selects the card whose code matches. Card events update the title and App.pKey and
 * load the card's images into cview1. Booking takes two steps: Button_Clicked_2 asks the server
 * whether the product can be booked and fills the booking panel, then Button_Clicked_3 checks the
 * quantity and saves it to the cart, after which GetCart refreshes the cart badge.
 */
using Newtonsoft.Json;
using PanCardView;
using PanCardView.EventArgs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDetail : ContentPage
    {
        /// <summary>
        /// Set while a navigation call is awaited, so that repeated taps on the image, cart, back
        /// or home handlers return early instead of pushing or popping a second page.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Shared by the search fetch and the cart save; GetCart and the booking check create their
        /// own clients.
        /// </summary>
        HttpClient _client = new HttpClient();

        /// <summary>
        /// prd_code is the code of the card to select once the list is bound, and GetProduct
        /// compares it without regard to case.
        /// </summary>
        string prd_code, prd_name;
        int subcatg;
        /// <summary>
        /// When this equals "N", each card that appears is added to the persisted "newarvpcode"
        /// list in Cview_ItemAppearing.
        /// </summary>
        string cType = "";
        /// <summary>
        /// Bound to cview and indexed with cview.SelectedIndex by the specification, booking and
        /// image handlers, so its order must match the carousel's items.
        /// </summary>
        IList<ProductDet> _product;
        /// <summary>
        /// Decides whether Back_Tapped closes the page with PopModalAsync or with PopAsync.
        /// </summary>
        bool cModal = false;

        public PDetail()
        {
            InitializeComponent();
        }
        /// <summary>
        /// With no list and no search text, GetProduct skips the fetch, binds a null source and
        /// returns before selecting any card.
        /// </summary>
        public PDetail(string code, string name, int scatg)
        {
            InitializeComponent();
            prd_code = code;
            prd_name = name;
            subcatg = scatg;
            // The specification panel stays hidden until Button_Clicked fills it for the current
            // card.
            specification.IsVisible = false;
            GetProduct();
        }
        /// <summary>
        /// The caller's list is shown as it is, with no request; the gallery uses whatever PIMG
        /// lists those items already carry, because PIMG is only built on the search path.
        /// </summary>
        public PDetail(string code, string name, int scatg, IList<ProductDet> rProduct, bool rModal = false, string rType = "")
        {
            InitializeComponent();
            prd_code = code;
            prd_name = name;
            subcatg = scatg;
            specification.IsVisible = false;
            _product = rProduct;
            cModal = rModal;
            cType = rType;
            GetProduct();
        }
        /// <summary>
        /// The search text is passed on, so GetProduct builds _product from the server's answer.
        /// </summary>
        public PDetail(string code, string name, int scatg, string rSearch, bool rModal = false)
        {
            InitializeComponent();
            prd_code = code;
            prd_name = name;
            subcatg = scatg;
            specification.IsVisible = false;
            cModal = rModal;
            GetProduct(rSearch);
        }



        protected override void OnAppearing()
        {
            // Runs on every appearance, so the cart badge is refreshed when the user returns to
            // this page.
            GetCart();
            base.OnAppearing();            
        }
        async void GetProduct(string search = "")
        {
            // Only non-blank search text triggers a request; otherwise _product keeps what the
            // constructor stored.
            if (!string.IsNullOrWhiteSpace(search))
            {
                try
                {
                    string parurl = "unid=" + App.pDeviceId;
                    // Escaping keeps spaces or "&" in the search text from breaking the query
                    // string.
                    parurl = parurl + "&cnd=" + Uri.EscapeDataString(search);
                    string getApiUrl = "http://203.0.113.10/api//getProducts.aspx?" + parurl;
                    string getData = await _client.GetStringAsync(getApiUrl);
                    var products = JsonConvert.DeserializeObject<List<ProductDet>>(getData);
                    _product = new ObservableCollection<ProductDet>(products);
                    foreach (ProductDet p in _product)
                    {
                        // The main picture comes first, then each extra picture whose IMGYESNO
                        // flag is nonzero, with "_1", "_2" or "_3" added to its code; for example,
                        // flags 0, 1, 1 give the list IMG, IMG2, IMG3 at positions 0, 1, 2, which
                        // TapGestureRecognizer_Tapped has to map back.
                        List<PrdImg> img = new List<PrdImg>();
                        img.Add(new PrdImg { PRD_IMG = p.IMG, PRD_CODE = p.PRD_CODE, PRD_CODE1 = p.PRD_CODE });
                        if (p.IMGYESNO1 != 0)
                            img.Add(new PrdImg { PRD_IMG = p.IMG1, PRD_CODE = p.PRD_CODE + "_1" });
                        if (p.IMGYESNO2 != 0)
                            img.Add(new PrdImg { PRD_IMG = p.IMG2, PRD_CODE = p.PRD_CODE + "_2" });
                        if (p.IMGYESNO3 != 0)
                            img.Add(new PrdImg { PRD_IMG = p.IMG3, PRD_CODE = p.PRD_CODE + "_3" });
                        p.PIMG = img;
                    }
                }
                catch (Exception)
                {
                    // Any failure in the request or parsing leaves the carousel empty, and the
                    // return below skips the selection.
                    _product = null;
                }
            }
            // The template is set before the source so that the items are built with it.
            cview.ItemTemplate = CreateDetailTemplate();
            cview.ItemsSource = _product;
            if (_product == null) return;

            // Codes are compared in upper case, so "ab12" matches "AB12"; if several cards match,
            // the last one decides the selected index and the title.
            foreach (ProductDet p in _product.Where(c => c.PRD_CODE.ToUpper().Equals(prd_code.ToUpper())).ToList())
            {
                var index = _product.IndexOf(p);
                cview.SelectedIndex = index;
                Title = p.PRD_NAME;
                title1.Text = p.PRD_NAME;
            }            
        }

        /// <summary>
        /// Keeps the page title and App.pKey in step with the item carried by the swipe event.
        /// </summary>
        private void Cview_ItemSwiped(CardsView view, ItemSwipedEventArgs e)
        {
            var details = e.Item as ProductDet;
            Title = details.PRD_NAME;
            title1.Text = details.PRD_NAME;
            App.pKey = details.PRD_CODE;
        }
        private void Cview_ItemAppearing(CardsView view, ItemAppearingEventArgs e)
        {
            // Clearing the source first makes the gallery rebuild for the new card rather than
            // keep the previous product's pictures.
            cview1.ItemsSource = null;
            var details = e.Item as ProductDet;
            Title = details.PRD_NAME;
            title1.Text = details.PRD_NAME;
            view.ForceLayout();
            cview1.ItemsSource = details.PIMG;
            App.pKey = details.PRD_CODE;
            // The codes are stored as one string in which each code is followed by "`!~"; for
            // example, "A1`!~" becomes "A1`!~B2`!~" when B2 appears, and stays unchanged when A1
            // appears again.
            if (cType == "N")
            {
                string prods = "";
                if (Application.Current.Properties.ContainsKey("newarvpcode"))
                {
                    prods = Application.Current.Properties["newarvpcode"].ToString();
                }
                if (!string.IsNullOrWhiteSpace(prods))
                {
                    if (!Array.Exists(prods.Split(new[] { "`!~" }, StringSplitOptions.None), s => s.Equals(details.PRD_CODE)))
                    {
                        prods = prods + details.PRD_CODE + "`!~";
                    }
                }
                else
                {
                    prods = prods + details.PRD_CODE + "`!~";
                }
                Application.Current.Properties["newarvpcode"] = prods;
                // The save is started without being awaited, so the handler returns at once.
                Application.Current.SavePropertiesAsync();

                details.BACKCOLOR = "";
            }
        }

        /// <summary>
        /// Every label is cleared first so that no value from the product shown before stays behind
        /// in a row this product leaves unset.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            specification.IsVisible = true;
            phead.Text = "";            
            psubcatg.Text = "";
            pcatg.Text = "";
            pprd_code.Text = "";
            prate.Text = "";
            pmcarton.Text = "";
            ppacking.Text = "";
            pmoq.Text = "";
            pprd_unit.Text = "";
            pprd_desc.Text = "";
            pyoutube.Text = "";

            // Takes the current card by position, which relies on SelectedIndex matching the order
            // of _product.
            ProductDet details = _product.ElementAt(cview.SelectedIndex);
            phead.Text = details.PRD_NAME;
            pprd_code.Text = details.PRD_CODE;
            psubcatg.Text = details.SUBCATG;
            pcatg.Text = details.CATEGORY;
            // The carton row has two views, mcart and mcart1, which are shown or hidden together.
            if (string.IsNullOrWhiteSpace(details.MCARTON.ToString()))
            {
                mcart.IsVisible = false;
                mcart1.IsVisible = false;
            }
            else
            {
                mcart.IsVisible = true;
                mcart1.IsVisible = true;
                pmcarton.Text = details.MCARTON.ToString();
                pmcarton.IsVisible = true;
            }
            // A zero rate hides the rate row; otherwise the format "0.00;;#" gives two decimals,
            // so 12.5 shows as "₹ 12.50".
            if (details.RATE == 0)
            {
                mrate.IsVisible = false;
                mrate1.IsVisible = false;
            }
            else
            {
                mrate.IsVisible = true;
                mrate1.IsVisible = true;
                prate.Text = "₹ " + details.RATE.ToString("0.00;;#");
                prate.IsVisible = true;
            }

            // A zero minimum order quantity hides both MOQ views; otherwise the raw number is
            // shown.
            if (details.MOQ == 0)
            {
                mmoq.IsVisible = false;
                mmoq1.IsVisible = false;
            }
            else
            {
                mmoq.IsVisible = true;
                mmoq1.IsVisible = true;
                pmoq.Text = details.MOQ.ToString();
                pmoq.IsVisible = true;
            }
            // Only the value label is toggled here; no separate caption view is shown or hidden
            // for packing.
            if (string.IsNullOrWhiteSpace(details.INNERPACK.ToString()))
            {
                ppacking.IsVisible = false;
            }
            else
            {
                ppacking.Text = details.INNERPACK.ToString() ;
                ppacking.IsVisible = true;
            }
            if (string.IsNullOrWhiteSpace(details.PRD_UNIT))
            {
                pprd_unit.IsVisible = false;
            }
            else
            {
                pprd_unit.Text = details.PRD_UNIT;
                pprd_unit.IsVisible = true;
            }
            if (string.IsNullOrWhiteSpace(details.PRD_DESC))
            {
                pprd_desc.IsVisible = false;
            }
            else
            {
                pprd_desc.Text = details.PRD_DESC;
                pprd_desc.IsVisible = true;
            }
            // The link text kept in pyoutube is the one OnYoutube later opens.
            if (string.IsNullOrWhiteSpace(details.YOUTUBE))
            {
                pytb.IsVisible = false;
            }
            else
            {
                pytb.IsVisible = true;
                pyoutube.Text = details.YOUTUBE;
            }
        }


        /// <summary>
        /// The badge is hidden first and shown only for a nonzero count from the first row's CNT;
        /// because errors are swallowed, a failed request, an empty answer or a count that doesn't
        /// fit a short leaves it hidden.
        /// </summary>
        async void GetCart()
        {
            try
            {
                this.fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                string parurl = "unid=" + App.pDeviceId;
                string getApiUrl = "http://203.0.113.10/api/getCart.aspx?" + parurl;
                string getData = await client.GetStringAsync(getApiUrl);
                var rows = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(getData);
                short cnt = Int16.Parse(rows[0]["CNT"].ToString());
                if (cnt != 0)
                {
                    cart.Text = cnt.ToString();
                    this.fcart.IsVisible = true;
                }
                else
                {
                    this.fcart.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes both overlay panels at once.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            specification.IsVisible = false;
            booking.IsVisible = false;
        }

        async void OnYoutube(object sender, EventArgs e)
        {
            // Opens whatever text Button_Clicked put in pyoutube, so the panel must have been
            // filled first.
            await Xamarin.Essentials.Launcher.OpenAsync(pyoutube.Text);
        }

        /// <summary>
        /// The hardware back key closes the specification panel first, then the booking panel, and
        /// only then leaves the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (specification.IsVisible)
            {
                specification.IsVisible = false;
                return true;
            }
            if (booking.IsVisible)
            {
                booking.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The server's status decides the outcome: 1 opens the booking panel, 2 means the item is
        /// already in the cart, 3 means failure, and any other value points to the subscription.
        /// </summary>
        private async void Button_Clicked_2(object sender, EventArgs e)       //Book Product
        {
            if (App.ChkConnection())
            {
                try
                {
                    ProductDet details = _product.ElementAt(cview.SelectedIndex);

                    HttpClient client = new HttpClient();
                    string parurl = "unid=" + App.pDeviceId;
                    parurl = parurl + "&prd_code=" + details.PRD_CODE;
                    string getApiUrl = "http://203.0.113.10/api//chkProduct.aspx?" + parurl;
                    string getData = String.Empty;
                    getData = await client.GetStringAsync(getApiUrl);
                    var rows = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(getData);
                    // A value that isn't a number from 0 to 255 makes Byte.Parse throw, which ends
                    // in the catch block's failure alert.
                    byte status = Byte.Parse(rows[0]["status"].ToString());
                    switch (status)
                    {
                        case 1:
                            booking.IsVisible = true;
                            prdcode.Text = "";
                            prdname.Text = "";
                            prd_unit.Text = "";
                            rate.Text = "";
                            qty.Text = "";
                            rt.Text = "";
                            amt.Text = "";
                            remarks.Text = "";
                            // The labels are cleared and then filled, so nothing stays from an
                            // earlier booking.
                            moq.Text = "";

                            prdcode.Text = details.PRD_CODE;
                            prdname.Text = details.PRD_NAME;
                            prd_unit.Text = details.PRD_UNIT;
                            // rate holds the raw rate for the amount calculation and the save
                            // request, while rt shows it formatted; for example, unit "Box" and
                            // rate 45 give "Box @ ₹ 45.00/-".
                            rate.Text = details.RATE.ToString();
                            moq.Text = details.MOQ.ToString();
                            rt.Text = details.PRD_UNIT + " @ ₹ " + details.RATE.ToString("0.00;;#") + "/-";
                            amt.Text = "= ₹ 0.00";
                            qty.Focus();
                            break;
                        case 2:
                            qty.Text = "";                            
                            DependencyService.Get<IMessage>().ShortAlert("Item already exists in the cart. Kindly go to your cart and modify the quantity instead");
                            break;
                        case 3:
                            qty.Text = "";
                            DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                            break;
                        default:
                            qty.Text = "";
                            DependencyService.Get<IMessage>().ShortAlert("Please check your subscription status.");
                            break;
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("No Net Connection.");
            }
        }

        /// <summary>
        /// The button stays disabled while this runs, and every path turns it back on, so a second
        /// tap can't send the same booking twice.
        /// </summary>
        async private void Button_Clicked_3(object sender, EventArgs e)     //Save to Cart
        {
            ((Button)sender).IsEnabled = false;
            if (string.IsNullOrWhiteSpace(qty.Text))
            {
                await DisplayAlert(App.pTitle, "Please enter Quantity.", "Ok");
                qty.Focus();
                ((Button)sender).IsEnabled = true;
            }
            else
            {                
                int qt = 0;
                // A quantity or MOQ that doesn't parse counts as 0, so text that isn't a number
                // fails the minimum check whenever the MOQ is above zero.
                int.TryParse(qty.Text, out qt);
                int moqt = 0;
                int.TryParse(moq.Text, out moqt);
                // With an MOQ of 12, a quantity of 6 gets the minimum alert, 30 gets the multiple
                // alert because 30 % 12 is 6, and 36 passes; an MOQ of 0 skips the multiple check.
                if ((qt < moqt))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Minimum order quantity for this product is " + moq.Text + ". Please add more quantity");
                    ((Button)sender).IsEnabled = true;
                }
                else if((moqt != 0) && (qt % moqt != 0))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Enter Quantity in Multiple of " + moqt.ToString());
                    ((Button)sender).IsEnabled = true;
                }
                else
                {
                    string parurl = "unid=" + App.pDeviceId;
                    // Each value is escaped, and "?? """ sends an empty value in place of null
                    // text.
                    parurl = parurl + "&prd_name=" + Uri.EscapeDataString(prdname.Text ?? "");
                    parurl = parurl + "&remarks=" + Uri.EscapeDataString(remarks.Text ?? "");
                    parurl = parurl + "&quantity=" + Uri.EscapeDataString(qty.Text ?? "");
                    parurl = parurl + "&rate=" + Uri.EscapeDataString(rate.Text ?? "");
                    parurl = parurl + "&prd_code=" + Uri.EscapeDataString(prdcode.Text ?? "");
                    parurl = parurl + "&prd_unit=" + Uri.EscapeDataString(prd_unit.Text ?? "");

                    string getApiUrl = "http://203.0.113.10/api//SaveCart.aspx?" + parurl;
                    string getData = String.Empty;
                    try
                    {
                        getData = await _client.GetStringAsync(getApiUrl);
                        var rows = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(getData);
                        // The result code picks the message: 0 invalid user, 1 success, 2 already
                        // in the cart, and any other value failure.
                        byte status = Byte.Parse(rows[0]["result"].ToString());

                        switch (status)
                        {
                            case 0:
                                DependencyService.Get<IMessage>().ShortAlert("Invalid User. Please check your subscription!");
                                break;
                            case 1:
                                DependencyService.Get<IMessage>().ShortAlert("Booking Done Successfully!");
                                break;
                            case 2:
                                DependencyService.Get<IMessage>().ShortAlert("Item already exists in the cart. Kindly go to your cart and modify the quantity instead.");
                                break;
                            default:
                                DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                    }
                    
                    // Whatever the outcome, the badge is refreshed and the booking panel closes.
                    GetCart();
                    ((Button)sender).IsEnabled = true;
                    booking.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Shows quantity times rate as the amount, so quantity 3 at rate 45 shows "= ₹ 135.00";
        /// quantity text that doesn't parse counts as 0.
        /// </summary>
        private void Qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            float val1 = 0;
            float val2 = 0;
            
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                float.TryParse(e.NewTextValue, out val1);
            }
            if (!string.IsNullOrWhiteSpace(rate.Text))
            {
                val2 = float.Parse(rate.Text);
            }
            float val3 = val1 * val2;
            amt.Text = "= ₹ " + val3.ToString("0.00");
        }

        async private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // i starts as the position in cview1 and is shifted to the image slot; with flags 0,
            // 1, 1, position 1 becomes 2 (IMG2) and position 2 becomes 3 (IMG3).
            int i = cview1.SelectedIndex;
            ProductDet details = _product.ElementAt(cview.SelectedIndex);
            if (details.IMGYESNO1 == 0 && i >= 1) i++;      // cview1 holds only the pictures the product has
            if (details.IMGYESNO2 == 0 && i >= 2) i++;
            List<PrdImg> img = new List<PrdImg>();
            string prd_img = "";
            string prdcode = "";
            prdcode = details.PRD_CODE;
            switch (i)
            {
                case 1:
                    prd_img = details.IMG1;
                    prdcode = prdcode + "_1";
                    break;
                case 2:
                    prd_img = details.IMG2;
                    prdcode = prdcode + "_2";
                    break;
                case 3:
                    prd_img = details.IMG3;
                    prdcode = prdcode + "_3";
                    break;
                default:
                    prd_img = details.IMG;
                    break;
            }
            // The full-screen page gets a list holding just the picture that was tapped, with its
            // suffixed code.
            img.Add(new PrdImg { PRD_IMG = prd_img, PRD_CODE = prdcode});
            if (isTap) return;
            isTap = true;
            await Navigation.PushAsync(new ProductImg(details.PRD_CODE, details.PRD_NAME, img));
            isTap = false;
        }

        async private void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            // The cart opens as a modal inside its own NavigationPage, without animation.
            await (Navigation.PushModalAsync(new NavigationPage(new Cart()), false));
            isTap = false;
        }

        /// <summary>
        /// Follows the same order as the hardware back key, then closes the page with a modal or a
        /// stack pop according to cModal.
        /// </summary>
        async private void Back_Tapped(object sender, EventArgs e)
        {
            if (specification.IsVisible)
            {
                specification.IsVisible = false;
            }
            else if (booking.IsVisible)
            {
                booking.IsVisible = false;
            }
            else if (cModal)
            {
                if (isTap) return;
                isTap = true;
                await Navigation.PopModalAsync();
                isTap = false;
            }
            else
            {
                if (isTap) return;
                isTap = true;
                await Navigation.PopAsync();
                isTap = false;
            }           
        }

        private void Cview1_UserInteracted(CardsView view, UserInteractedEventArgs args)
        {
            var status = args.Status;
        }
        private void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            // Replacing MainPage with a new Dashboard drops this page and its navigation stack, so
            // no pop is needed.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

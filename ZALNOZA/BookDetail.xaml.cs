/*
 * Shows the booking or custom-order lines for one date, fetched as JSON from a remote page, along
 * with a cart-count badge and a detail panel for a tapped line. The constructor stores the type
 * and date and shows the loading popup. Each OnAppearing then starts two independent requests: one
 * fills the badge, the other fills lstBook and hides the popup. Tapping a row writes labelled
 * spans into the detail labels, and back actions close that panel before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookDetail : ContentPage
    {
        public BookDetail()
        {
            InitializeComponent();
        }
            
        /// <summary>
        /// Set while a navigation call is running, so repeated taps on cart, back or home return
        /// early instead of acting twice.
        /// </summary>
        bool isTap;
        String cDate;
        /// <summary>
        /// "C" selects the custom-detail endpoint; any other value selects the booking-detail
        /// endpoint.
        /// </summary>
        String cType;
        /// <summary>
        /// rCaption becomes both the page title and the title1 label. The popup and indicator shown
        /// here are hidden only when GetBooking finishes, whether its request succeeds or fails.
        /// </summary>
        public BookDetail(String rType,String rDate, String rCaption)
        {
            InitializeComponent();

            Title = rCaption;
            title1.Text = rCaption;
          
            cDate = rDate;
            fcart.IsVisible = false;
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            cType = rType;
        }     
        /// <summary>
        /// Both loaders are async void, so they are started without being awaited. Data is
        /// therefore reloaded each time the page reappears, for example after the modal cart
        /// closes.
        /// </summary>
        protected override void OnAppearing()
        {

            GetCart();
            GetBooking();
            base.OnAppearing();
          
        }
        /// <summary>
        /// Expects a JSON array whose first object has a CNT field. For example, [{"CNT":3}] shows
        /// "3" on the badge. A zero count, an empty array, unparsable text or a network error all
        /// leave the badge hidden, because the catch discards the exception.
        /// </summary>
        private async void GetCart()
        {

            try
            {
                // Hidden first so a count from an earlier appearance does not stay visible if this
                // request fails.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();
                string querystring = "unid=" + App.pDeviceId;
                string str = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + querystring);
                List<Dictionary<string, object>> userlist = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(str);
                // Int16.Parse throws for non-numeric text or values outside -32768..32767, and
                // that exception ends in the empty catch.
                int cnt = Int16.Parse(userlist[0]["CNT"].ToString());
                if (cnt != 0)
                {
                    cart.Text = cnt.ToString();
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
        /// <summary>
        /// Requests the lines for cDate with option=detail and binds them to lstBook. If any step
        /// throws, the list keeps its previous source.
        /// </summary>
        private async void GetBooking()
        {
            
            try
            {
                HttpClient client = new HttpClient();
                string querystring = "unid=" + App.pDeviceId;
                querystring = querystring + "&option=" + "detail";
                querystring = querystring + "&date=" + cDate;
                String apiUrl = cType == "C" ? "getCustomDetail.aspx" : "getBookdetail.aspx";
                string str = await client.GetStringAsync("http://203.0.113.10/JM//" + apiUrl + "?" + querystring);
                List<BookDet> userlist = JsonConvert.DeserializeObject<List<BookDet>>(str);
                lstBook.ItemsSource = userlist;
            }
            catch (Exception )
            {
            }
            // These lines sit after the try/catch, so the loading overlay is dismissed on success
            // and on failure.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;

        }

        async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap == true)
            {
                return;
            }
            isTap = true;
            // The cart opens modally inside its own NavigationPage, without animation.
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }
        void Close_Clicked(object sender, EventArgs e)
        {
            popup.IsVisible = false;
            bookdetails.IsVisible = false;
        }
        /// <summary>
        /// Each label receives a normal-font caption span followed by a bold-font value span. RATE
        /// and AMT are shown with two decimals, so 12.5 becomes "₹ 12.50". The quantity is joined
        /// to its unit with a space.
        /// </summary>
        void LstBook_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            BookDet book = e.Item as BookDet;
            bookdetails.IsVisible = true;
            bookdetails.WidthRequest = App.ScreenWidth;
            FormattedString order = new FormattedString();
            order.Spans.Add(new Span() { Text = "Order No.: ", FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = Color.Black, FontFamily = App.cNormalFont });
            // The value fields are read with ToString, so VCH, PRD_NAME, PRD_CODE, REMARKS and
            // STATUS must be non-null for the panel to fill.
            order.Spans.Add(new Span() { Text = book.VCH.ToString(), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            billno.FormattedText = order;


            FormattedString prdNm = new FormattedString();
            prdNm.Spans.Add(new Span() { Text = "Product Name: ", FontSize = 14, FontFamily = App.cNormalFont });
            prdNm.Spans.Add(new Span() { Text = book.PRD_NAME.ToString(), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            prdname.FormattedText = prdNm;

            FormattedString prdCode = new FormattedString();
            prdCode.Spans.Add(new Span() { Text = "Product Code: ", FontSize = 14, FontFamily = App.cNormalFont });
            prdCode.Spans.Add(new Span() { Text = book.PRD_CODE.ToString(), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            prdcode.FormattedText = prdCode;

            FormattedString qntty = new FormattedString();
            qntty.Spans.Add(new Span() { Text = "Quantity: ", FontSize = 14, FontFamily = App.cNormalFont });
            qntty.Spans.Add(new Span() { Text = book.QUANTITY.ToString() + " " + book.PRD_UNIT, FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            qty.FormattedText = qntty;

            FormattedString rte = new FormattedString();
            rte.Spans.Add(new Span() { Text = "Rate: ", FontSize = 14, FontFamily = App.cNormalFont });
            rte.Spans.Add(new Span() { Text = "₹ " + book.RATE.ToString("0.00"), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            rate.FormattedText = rte;

            FormattedString amount = new FormattedString();
            amount.Spans.Add(new Span() { Text = "Amount.: ", FontSize = 14, FontFamily = App.cNormalFont });
            amount.Spans.Add(new Span() { Text = "₹ " + book.AMT.ToString("0.00"), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            amt.FormattedText = amount;

            FormattedString rmrks = new FormattedString();
            rmrks.Spans.Add(new Span() { Text = "Remarks: ", FontSize = 14,  FontFamily = App.cNormalFont });
            rmrks.Spans.Add(new Span() { Text = book.REMARKS.ToString(), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            remarks.FormattedText = rmrks;

            FormattedString stus = new FormattedString();
            stus.Spans.Add(new Span() { Text = "Status: ", FontAttributes = FontAttributes.Bold, FontSize = 14,  FontFamily = App.cNormalFont });
            stus.Spans.Add(new Span() { Text = book.STATUS.ToString(), FontSize = 14, TextColor = Color.Black, FontFamily = App.cBoldFont });
            status.FormattedText = stus;

            // The comment is optional. Blank text sets FormattedText to null, so a previously
            // tapped row's comment is not left showing.
            if (!String.IsNullOrWhiteSpace(book.COMMENT))
            {
                FormattedString fcomment = new FormattedString();
                fcomment.Spans.Add(new Span() { Text = "Comment: ", FontAttributes = FontAttributes.Bold, FontSize = 14, FontFamily = App.cNormalFont });
                fcomment.Spans.Add(new Span() { Text = book.COMMENT.ToString(), FontSize = 14, FontFamily = App.cBoldFont });
                comment.FormattedText = fcomment;
            }
            else
            {
                comment.FormattedText = null;
            }
        }
        /// <summary>
        /// While the detail panel is open, the first back tap only closes it. Otherwise the tap
        /// pops this page, guarded by isTap.
        /// </summary>
        async void Back_Tapped(object sender, EventArgs e)
        {
            if (bookdetails.IsVisible)
            {
                bookdetails.IsVisible = false;
                return;
            }
            if (isTap == true)
            {
                return;
            }
            isTap = true;
           await Navigation.PopAsync();
            isTap = false;


        }
        /// <summary>
        /// Returning true consumes the hardware back press while the panel is open. Otherwise the
        /// default handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (bookdetails.IsVisible)
            {
                bookdetails.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
       
        }


        void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap == true)
            {
                return;
            }
            isTap = true;
            // Replaces the whole main page with a new Dashboard instead of navigating. Because
            // this assignment is synchronous, isTap is reset at once.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

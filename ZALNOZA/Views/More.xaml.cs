/*
 * Shows the account and settings page. Each time it appears, it asks the shop server for the
 * user's profile image and cart count, keyed by App.pDeviceId, and rebuilds a fixed seven-entry
 * menu. Tapping an entry opens a modal page, shares a message supplied by the server, or shows the
 * sendfdbk feedback panel. Every server reply is a JSON array of dictionaries, and only its first
 * row is read. The isTap field is shared by the tap, back and navigation handlers so a second
 * action is ignored while one is running.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class More : ContentPage
    {
        /// <summary>
        /// Set before an awaited navigation and cleared after it, so a repeated tap during the push
        /// returns early instead of opening a second page.
        /// </summary>
        private bool isTap;
        public More()
        {
            InitializeComponent();
            // Android shows pAndroid_Version, and every other runtime platform shows piOS_Version.
            version.Text = "Version : " + (Xamarin.Forms.Device.RuntimePlatform == Device.Android ? App.pAndroid_Version : App.piOS_Version);
        }

        protected override void OnAppearing()
        {
            // All three loads are async void and are not awaited, so they finish after
            // base.OnAppearing in no fixed order.
            GetUserImage();
            GetCart();
            GetMenu();
            base.OnAppearing();
        }

        private async void GetCart()
        {
            try
            {
                // The badge is hidden first so that a failed request or a thrown parse leaves no
                // count from an earlier visit showing.
                fcart.IsVisible = false;
                HttpClient httpclient = new HttpClient();
                string url = "unid=" + App.pDeviceId;
                var cartL = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await httpclient.GetStringAsync("http://203.0.113.10/shop/getCart.aspx?" + url));
                // CNT is parsed as a short, so a value outside that range throws and the empty
                // catch leaves the badge hidden; "3" shows a badge of 3, while "0" hides it.
                int icart = short.Parse(cartL[0]["CNT"].ToString());
                if (icart != 0)
                {
                    cart.Text = icart.ToString();
                    fcart.IsVisible = true;
                }
                else
                    fcart.IsVisible = false;
            }
            catch(Exception ex)
            {

            }
        }

        private async void GetUserImage()
        {
            try
            {
                HttpClient httpclient = new HttpClient();
                string url = "unid=" + App.pDeviceId;
                var custdt = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await httpclient.GetStringAsync("http://203.0.113.10/shop//ChkUid.aspx?" + url));
                // An empty imgidpath falls back to the bundled noimg.png; a non-empty value must
                // be an absolute URI, or new Uri throws and the image is left unchanged.
                if (string.IsNullOrEmpty(custdt[0]["imgidpath"].ToString()))
                {
                    userimg.Source = ImageSource.FromFile("noimg.png");
                    return;
                }
                // A cache validity of ten seconds means a changed profile picture is fetched again
                // soon rather than served from the cache.
                userimg.Source = new UriImageSource
                {
                    Uri = new Uri(custdt[0]["imgidpath"].ToString()),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(0, 0, 10)
                };
            }
            catch(Exception ex)
            {

            }
        }

        private void GetMenu()
        {
            // The CCODE values are the keys that LstMenu_ItemTapped switches on, so renumbering an
            // entry here changes what tapping it does.
            List<Tables> lstitems = new List<Tables>()
            {
                new Tables() {CCODE = 1, NAME = "About Us", PRD_IMAGE = "aboutus.png"},
                new Tables() {CCODE = 2, NAME = "My Cart", PRD_IMAGE = "cart.png"},
                new Tables() {CCODE = 3, NAME = "Custom Orders", PRD_IMAGE = "customord.png"},
                new Tables() {CCODE = 4, NAME = "Contact", PRD_IMAGE = "contact.png"},
                new Tables() {CCODE = 5, NAME = "Share this App", PRD_IMAGE = "share.png"},
                new Tables() {CCODE = 6, NAME = "Feedback", PRD_IMAGE = "feedback.png"},
                new Tables() {CCODE = 7, NAME = "Terms & Condition", PRD_IMAGE = "edit.png"},
            };
            lstMenu.ItemsSource = lstitems;
        }

        private async void LstMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isTap) return;
            isTap = true;
            var menu = (Tables)e.Item;
            switch (menu.CCODE)
            {
                case 1:
                    // About_TC receives "A" here and "T" for the Terms & Condition entry, so the
                    // same page serves both.
                    await Navigation.PushModalAsync(new NavigationPage(new About_TC("A")), false);
                    break;
                case 2:
                    await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
                    break;
                case 3:
                    await Navigation.PushModalAsync(new NavigationPage(new CustomOrder()), false);
                    break;
                case 4:
                    await Navigation.PushModalAsync(new NavigationPage(new ContactUS()), false);
                    break;
                case 5:
                    try
                    {
                        HttpClient httpclient = new HttpClient();
                        string url = "unid=" + App.pDeviceId;
                        // The platform parameter is sent with an empty value.
                        url = url + "&platform=";
                        var appdtl = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await httpclient.GetStringAsync("http://203.0.113.10/shop//ShareMsg.aspx?" + url));
                        string shareMsg = appdtl[0]["SHAREMSG"].ToString();
                        // The server sends literal backslash-n pairs, which are turned into real
                        // line breaks before the text is shared.
                        shareMsg = shareMsg.Replace("\\n", System.Environment.NewLine);

                        var shareRequest = new ShareTextRequest {Uri = shareMsg, Title = "Share " + App.pAppName, Subject = "Share " + App.pAppName,
                        Text = shareMsg};
                        await Share.RequestAsync(shareRequest);
                        // Any exception from the request, the parse or the share sheet skips this
                        // line and shows the retry alert instead.
                        DependencyService.Get<IMessage>().ShortAlert("Shared Successfully");
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Please try again later");
                    }
                    break;
                case 6:
                    // This only reveals the panel; SendFeedback, Close_Clicked and the back button
                    // hide it again.
                    sendfdbk.IsVisible = true;
                    break;
                case 7:
                    await Navigation.PushModalAsync(new NavigationPage(new About_TC("T")), false);
                    break;
            }
            // The flag is reset only after the awaited case completes, so taps stay blocked for
            // the whole navigation or share.
            isTap = false;
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()),false);
            isTap = false;
        }

        /// <summary>
        /// Always returns true, so the platform never handles Back itself. An open feedback panel
        /// is closed first; otherwise the cast chain expects this page to sit in a NavigationPage
        /// whose parent is a Dashboard, and asks that Dashboard to show home.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (sendfdbk.IsVisible)
                sendfdbk.IsVisible = false;
            else
            {
                if (isTap) return true;
                isTap = true;
                (((Parent as NavigationPage).Parent) as Dashboard).ShowHome();
                isTap = false;
            }
            return true;
        }

        private async void SendFeedback(object sender, EventArgs e)
        {
            // Whitespace-only text is not empty and passes this check.
            if (string.IsNullOrEmpty(txtRemarks.Text))
                DependencyService.Get<IMessage>().ShortAlert("Please enter some title / Description");
            else
            {
                try
                {
                    HttpClient httpclient = new HttpClient();
                    string url = "unid=" + App.pDeviceId;
                    // The remarks are escaped so that spaces, ampersands or equals signs in the
                    // user's text cannot break the query string.
                    url = url + "&remarks=" + Uri.EscapeDataString(txtRemarks.Text);
                    var custdt = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await httpclient.GetStringAsync("http://203.0.113.10/shop//SaveFeedback.aspx?" + url));
                    // A result of 1 means saved and 2 means a server-side failure; any other byte
                    // is treated as not subscribed. A value that is not a byte throws into the
                    // catch, which shows the failure message.
                    byte res = byte.Parse(custdt[0]["result"].ToString());
                    switch (res)
                    {
                        case 1:
                            DependencyService.Get<IMessage>().ShortAlert("Thanks for your feedback.");
                            break;
                        case 2:
                            DependencyService.Get<IMessage>().ShortAlert("Sorry but due to some technical reasons we have not received your feedback. Please try again in some time.");
                            break;
                        default:
                            DependencyService.Get<IMessage>().ShortAlert("You are not subscribed with us.");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Sorry but due to some technical reasons we have not received your feedback. Please try again in some time.");
                }
                // The panel closes after every outcome, including a failure, but the entered text
                // is not cleared here.
                sendfdbk.IsVisible = false;
            }
        }

        private async void OnSignout(object sender, EventArgs e)
        {
            // DisplayAlert returns true for its accept button, which is labelled "Cancel" here, so
            // a false result means the user pressed "Ok".
            bool logoutchk = await DisplayAlert(App.pTitle, "Are you sure want to Signout?", "Cancel", "Ok");
            if (!logoutchk)
                OnLogout();
        }

        private async void OnLogout()
        {
            try
            {
                HttpClient httpclient = new HttpClient();
                var res = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await httpclient.GetStringAsync("http://203.0.113.10/shop/Logout.aspx?unid=" + App.pDeviceId));
                DependencyService.Get<IMessage>().ShortAlert(res[0]["message"].ToString());
                // Replacing MainPage discards the whole page stack, and this happens only after
                // the server's logout reply has been read.
                Application.Current.MainPage = new MainPage();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("Please try again later");
            }
        }

        private void Close_Clicked(object sender, EventArgs e)
        {
            sendfdbk.IsVisible = false;
        }

        private async void OnManage(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            // isTap stays set until the profile page has been pushed, blocking other taps until
            // then.
            await Navigation.PushModalAsync(new NavigationPage(new ChangeProfile()), false);
            isTap = false;
        }
    }
}

/*
 * Builds the account page's menu and cart badge from two HTTP requests keyed by the device id,
 * sent each time the page appears. GetCart shows the badge only for a nonzero count. GetMenu adds
 * the Outstanding entry only when the server's outstand flag is 1. Tapping a menu item or the cart
 * opens a modal page, and the shared isTap flag ignores further taps until that push finishes.
 * Back is consumed and switches the parent tabbed dashboard to its home view.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Account : ContentPage
    {
        /// <summary>
        /// Set while a modal push is awaited so repeated taps on the menu or cart cannot open a
        /// second page; both tap handlers share it.
        /// </summary>
        bool isTap;

        public Account()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {

            // Both calls are async void and are not awaited, so the two requests run concurrently
            // and OnAppearing returns before either finishes.
            GetCart();
            GetMenu();

            base.OnAppearing();
        }


        private async void GetCart()
        {
            try
            {
                // Hidden first so that a failed request leaves the badge hidden rather than
                // showing an old count.
                fcart.IsVisible = false;
                var client = new HttpClient();
                string param = "unid=" + App.pDeviceId;
                var content = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + param);

                var dt = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(content);

                // Reads CNT from the first row; a reply of [{"CNT":3}] gives 3, so the badge shows
                // "3". Any request or parse failure falls to the catch with the badge still
                // hidden.
                int qty = (short.Parse(dt[0]["CNT"].ToString()));
                if (qty != 0)
                {
                    cart.Text = qty.ToString();
                    fcart.IsVisible = true;
                }
                else
                    fcart.IsVisible = false;
            }
            catch (Exception)
            {

            }
        }

        private async void GetMenu()
        {
            try
            {
                var client = new HttpClient();
                string param = "unid=" + App.pDeviceId;
                var content = await client.GetStringAsync("http://203.0.113.10/JM//ChkUid.aspx?" + param);

                var dt = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(content);

                // Entries are added in display order, not CCODE order: Custom Order Booking (4)
                // comes second and Dispatch (2) third.
                List<Tables> placetable = new List<Tables>();


                placetable.Add(new Tables { CCODE = 1, NAME = "Booking" });
                placetable.Add(new Tables { CCODE = 4, NAME = "Custom Order Booking" });
                placetable.Add(new Tables { CCODE = 2, NAME = "Dispatch" });
                // Outstanding is listed only when the first row's outstand parses to 1; a 0 leaves
                // it out.
                if (byte.Parse(dt[0]["outstand"].ToString()) == 1)
                {
                    placetable.Add(new Tables { CCODE = 3, NAME = "Outstanding" });
                }
                placetable.Add(new Tables { CCODE = 5, NAME = "Ledger" });

                lstMenu.ItemsSource = placetable;
            }
            catch (Exception)
            {
                // On failure ItemsSource is not reassigned, so the list keeps whatever it showed
                // before.
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
        }

        private async void Cart_Clicked(object sender, EventArgs e)
        {

            if (!isTap)
            {
                isTap = true;
                // isTap is cleared once the modal page has been pushed, not when it is closed.
                await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
                isTap = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Walks up from this page to its NavigationPage and then to the TabbedPage, which is
            // cast to Dashboard.
            Dashboard dDash = this.Parent as NavigationPage != null ? (Dashboard)(((NavigationPage)this.Parent).Parent as TabbedPage) : null;
            dDash.ShowHome();
            // Returning true suppresses the default back action.
            return true;
        }

        private async void LstMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!isTap)
            {
                isTap = true;
                // CCODE selects the page; 1 and 4 both open Booking, with "B" and "C"
                // respectively. A code with no case opens nothing but still resets isTap.
                switch ((e.Item as Tables).CCODE)
                {
                    case 1:
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new Booking("B")), false);
                            break;
                        }
                    case 2:
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new Dispatch()), false);
                            break;
                        }
                    case 3:
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new Outstanding()), false);
                            break;
                        }
                    case 4:
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new Booking("C")), false);
                            break;
                        }
                    case 5:
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new Ledger()), false);
                            break;
                        }
                }
                isTap = false;

            }

        }
    }
}

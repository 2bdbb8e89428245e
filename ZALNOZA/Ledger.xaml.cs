/*
 * Fetches this device's ledger rows over HTTP, lists them and fills in opening, total debit, total
 * credit and closing figures, with a busy popup covering the page while it loads. The constructor
 * shows the popup and starts the load without awaiting it, and the load hides the popup whether it
 * succeeds or fails. A shared isTap flag makes the three navigation handlers ignore taps while a
 * navigation is still running.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ledger : ContentPage
    {
        public Ledger()
        {
            InitializeComponent();
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            GetLedger();
        }

        /// <summary>
        /// Set before each navigation and cleared after it, so a second tap during the await
        /// returns early.
        /// </summary>
        private bool isTap = false;

        private async void GetLedger()
        {
            try
            {
                var client = new HttpClient();
                var data = "unid=" + App.pDeviceId;
                var response = await client.GetStringAsync("http://203.0.113.10/app//getLedger.aspx?" + data);
                // If the response is the JSON literal null, ledger is null and LongCount throws,
                // which the catch turns into the retry alert.
                List<LedgerDet> ledger = JsonConvert.DeserializeObject<List<LedgerDet>>(response);
                if (ledger.LongCount() != 0)
                {
                    lstLedger.ItemsSource = ledger;
                    // Opening balance and year date come from the first row only.
                    var firstRow = ledger.ElementAt(0);
                    var op = firstRow.OPNBAL;
                    var tdr = ledger.Sum(c => c.DEBIT);
                    var tcr = ledger.Sum(c => c.CREDIT);
                    fydate.Text = firstRow.FYDATE;
                    // Closing equals opening minus debits plus credits, for example 1000 - 400 +
                    // 150 = 750. The test rounds to whole units, so a closing of 0.4 hides the
                    // totals even though rows exist.
                    if (Math.Round(op - tdr + tcr, 0)!=0)
                    {
                        main.IsVisible = true;
                        nodet.IsVisible = false;
                        lblopn.Text = App.ConvertText("N", op , "DbCr");
                        lbltotdb.Text = App.ConvertText("N", tdr, "Amt");
                        lbltotcr.Text = App.ConvertText("N", tcr, "Amt");
                        lblcls.Text = App.ConvertText("N", Math.Round(op - tdr + tcr,2), "DbCr");
                    }
                    else
                    {
                        main.IsVisible = false;
                        nodet.IsVisible = true;
                    }
                }
                else
                {
                    main.IsVisible = false;
                    nodet.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // The catch does not rethrow, so the popup is still cleared below.
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        async void Back_Tapped(object sender, EventArgs e)
        {
            if (isTap == true)
            {
                return;
            }
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;
        }

        async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap == true)
            {
                return;
            }
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        void Home_Clicked(object sender, EventArgs e)
        {
            if (isTap == true)
            {
                return;
            }
            isTap = true;
            // Replaces the app's root page instead of pushing a page.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

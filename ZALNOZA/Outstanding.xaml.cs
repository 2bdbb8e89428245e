/*
 * Shows a device's outstanding balances. The constructor shows a busy popup and starts GetOs,
 * which downloads a JSON list of DispDet entries, binds it to the list and sums BALANCE into a
 * formatted total. The tap handlers share the isTap flag, so only one navigation or alert runs at
 * a time.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace ZALNOZA {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  [XamlFilePath("Outstanding.xaml")]
  public partial class Outstanding: ContentPage {
    /// <summary>
    /// Set while a handler awaits navigation or an alert. Other taps return early until it clears,
    /// so a double tap cannot push or pop twice.
    /// </summary>
    bool isTap;
    public Outstanding() {
      InitializeComponent();
      popup.IsVisible = true;
      activityIndicator.IsRunning = true;
      GetOs();
    }
    protected override void OnAppearing() {
      base.OnAppearing();
    }
    /// <summary>
    /// Being async void, this lets the constructor return at once, while the popup stays up until
    /// the request ends. An exception from the request or parsing is swallowed, and the visibility
    /// of the list and total is left unchanged.
    /// </summary>
    async void GetOs() {
      try {
        HttpClient http = new HttpClient();
        string httpPath = "http://203.0.113.10/JM//getOs.aspx?" + "unid=" + App.pDeviceId;
        var outData = await http.GetStringAsync(httpPath);
        var data = JsonConvert.DeserializeObject < List < DispDet >> (outData);
        lstOs.ItemsSource = data;
        if (data.LongCount() > 0) {
          // For example, balances 500 and -200 sum to 300, shown as Cr; a total of 0 or below is
          // shown as Db.
          float inTotal = data.Sum(s => s.BALANCE);
          // NegativeSign is emptied so a negative total prints without a minus sign, and the Cr or
          // Db suffix carries the direction instead.
          var culture = new CultureInfo("en-IN") {
            NumberFormat = {
              CurrencySymbol = "₹", CurrencyGroupSeparator = ",", NegativeSign = ""
            }
          };
          var stringtotal = string.Format(culture, "{0:c}", inTotal);
          if (inTotal > 0) {
            stringtotal = stringtotal + " Cr";
          } else {
            stringtotal = stringtotal + " Db";
          }
          totos.Text = stringtotal;
          nodet.IsVisible = false;
          lstOs.IsVisible = true;
          btotos.IsVisible = true;
        } else {
          lstOs.IsVisible = false;
          nodet.IsVisible = true;
          btotos.IsVisible = false;
        }
      } catch (Exception) {} popup.IsVisible = false;
      // Runs after both success and a swallowed failure, so the busy popup is cleared either way.
      activityIndicator.IsRunning = false;
    }
    async void Back_Tapped(object sender, EventArgs e) {
      if (isTap) {
        return;
      }
      isTap = true;
      await Navigation.PopModalAsync();
      isTap = false;
    }
    async void Cart_Clicked(object sender, EventArgs e) {
      if (isTap) {
        return;
      }
      isTap = true;
      await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
      isTap = false;
    }
    async void lstOs_ItemTapped(object sender, ItemTappedEventArgs e) {
      if (isTap) {
        return;
      }
      isTap = true;
      var bill = e.Item as DispDet;
      // Entries whose TYPE starts with B, A, G or 0 get an alert instead of a detail page. Others
      // open DispatchDetail with their VCHKEY and VCHNO.
      if (bill.TYPE.Substring(0, 1) == "B" || bill.TYPE.Substring(0, 1) == "A" || bill.TYPE.Substring(0, 1) == "G" || bill.TYPE.Substring(0, 1) == "0") {
        await DisplayAlert(App.pTitle, "Details not available", "Ok");
      } else {
        await Navigation.PushAsync(new DispatchDetail(bill.VCHKEY, bill.VCHNO));
      }
      isTap = false;
    }
    void Home_Clicked(object sender, EventArgs e) {
      if (isTap) {
        return;
      }
      isTap = true;
      // Replaces the root page rather than pushing one, so the current modal stack is dropped.
      Application.Current.MainPage = new Dashboard();
      isTap = false;
    }
  }
}

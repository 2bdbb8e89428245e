/*
 * Shows the device's shopping cart from a remote service and lets the user change quantities,
 * remove lines or check out. getCart fetches the cart rows for App.pDeviceId as JSON, binds them
 * to the list and fills the count, quantity and amount totals; update, remove and checkout each
 * call it again to refresh. OnMore copies one row into the booking overlay, Qty_TextChanged
 * previews the line amount as the quantity changes, and Update_Clicked checks the quantity against
 * the minimum order quantity before sending it. The overlay's labels hold the row being edited
 * between OnMore and Update_Clicked.
 */
using Newtonsoft.Json;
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
	public partial class Cart : ContentPage
	{
		/// <summary>
		/// Set while a navigation handler runs, so a second tap in the meantime is ignored.
		/// </summary>
		bool isTap = false;
		/// <summary>
		/// One client shared by every request on this page.
		/// </summary>
		HttpClient _client = new HttpClient();
		ObservableCollection<CartDetail> _cart;

		/// <summary>
		/// Row last opened in the edit overlay by OnMore.
		/// </summary>
		CartDetail cDet;
		public Cart ()
		{
			InitializeComponent();
			// Busy overlay shown before the fetch; getCart's finally block hides it.
			popup.IsVisible = true;
			activityIndicator.IsRunning = true;

			// getCart is async void, so the constructor returns before the data arrives.
			getCart();
		}

		/// <summary>
		/// Any exception from the request or JSON parsing is swallowed, leaving the current view as
		/// it was, and finally always hides the busy overlay.
		/// </summary>
		private async void getCart()
		{
			try
			{
				var _UserContent = new FormUrlEncodedContent(new[]
			  {
				new KeyValuePair<string, string>("unid", App.pDeviceId)
			});

				// FormUrlEncodedContent only URL-encodes the pair, giving text such as "unid=abc"
				// after the "?".
				string newUri = "http://203.0.113.10/JM//getCartDet.aspx?" + _UserContent.ReadAsStringAsync().Result;

				var response = await _client.GetStringAsync(newUri);
				_cart = JsonConvert.DeserializeObject<ObservableCollection<CartDetail>>(response);

				// An empty array shows the nocart message instead of the list.
				if (_cart.LongCount() == 0)
				{
					cartView.IsVisible = false;
					nocart.IsVisible = true;
				}
				else
				{
					nocart.IsVisible = false;
					cartView.IsVisible = true;
					cartView.ItemsSource = _cart;
				}

				// For example, rows with QUANTITY 2 and 3 and AMT 10.5 and 4 give tQty 5 and tAmt
				// 14.5, shown as "₹ 14.50".
				int tQty = _cart.Sum(c => c.QUANTITY);

				float tAmt = _cart.Sum(c => c.AMT);

				totcnt.Text = _cart.Count.ToString("0");
				// The "#" format renders zero as an empty string.
				totqty.Text = tQty.ToString("#");
				// The third section "#" applies to zero, so a zero total shows just the currency
				// symbol.
				totamt.Text = "₹ " + tAmt.ToString("0.00;;#");
				if (_cart.Count == 0)
					checkout.IsVisible = false;
			}
			catch (Exception)
			{
			}
			finally
			{
				popup.IsVisible = false;
				activityIndicator.IsRunning = false;
			}
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			var answer = await DisplayAlert(App.pTitle, "Do you want to Confirm/Checkout Order?", "Yes", "No");

			if (answer)
			{
				try
				{
					var _UserContent = new FormUrlEncodedContent(new[]
				  {
					new KeyValuePair<string, string>("unid", App.pDeviceId)
				});

					string newUri = "http://203.0.113.10/JM//SaveOrder.aspx?" + _UserContent.ReadAsStringAsync().Result;

					var response = await _client.GetStringAsync(newUri);
					// The reply is a JSON array whose first object's "result" field is "1" on
					// success.
					List<Dictionary<string, object>> resUpdateq = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);

					getCart();
					if (resUpdateq[0]["result"].ToString() == "1")
						DependencyService.Get<IMessage>().LongAlert("Your orders have been confirmed! Your cart is empty now");
					else
						DependencyService.Get<IMessage>().ShortAlert("Some Issue. Please try again.");
				}
				catch (Exception)
				{
					// Also reached when the array is empty or lacks "result".
					DependencyService.Get<IMessage>().ShortAlert("Some Issue. Please try again.");
				}
			}
		}

		private async void Back_Tapped(object sender, EventArgs e)
		{
			if (isTap)
			{
				return;
			}
			isTap = true;

			await Navigation.PopModalAsync();

			isTap = false;
		}

		private void Home_Clicked(object sender, EventArgs e)
		{
			if (isTap)
			{
				return;
			}
			isTap = true;

			// Replaces the application's root page instead of popping this modal.
			Application.Current.MainPage = new Dashboard();

			isTap = false;
		}

		public async void OnRemove(object sender, EventArgs e)
		{
			var answer = await DisplayAlert(App.pTitle, "Are you sure you want to Remove this item from Cart?", "Yes", "No");

			if (answer)
			{
				try
				{
					// CommandParameter carries the row bound to the tapped button.
					var cartData = (sender as Button).CommandParameter as CartDetail;
					var _UserContent = new FormUrlEncodedContent(new[]
				  {
					new KeyValuePair<string, string>("unid", App.pDeviceId),
					new KeyValuePair<string, string>("billno", cartData.BILLNO.ToString())
				});

					string newUri = "http://203.0.113.10/JM//DeleteCart.aspx?" + _UserContent.ReadAsStringAsync().Result;

					var response = await _client.GetStringAsync(newUri);
					List<Dictionary<string, object>> resUpdateq = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
					// A non-numeric result makes byte.Parse throw, which lands in the catch below.
					byte res = byte.Parse(resUpdateq[0]["result"].ToString());

					if (res == 1)
					{
						getCart();
						DependencyService.Get<IMessage>().LongAlert("This Product has been removed from cart.");
					}
					else
					{
						DependencyService.Get<IMessage>().LongAlert("Issue in removal. Try again later!!");
					}
				}
				catch (Exception)
				{
					DependencyService.Get<IMessage>().LongAlert("Issue in removal. Try again later!!");
				}
			}
		}

		private void OnMore(object sender, EventArgs e)
		{
			// Every overlay field is cleared before being filled from the tapped row.
			booking.IsVisible = true;
			prdcode.Text = "";
			prdname.Text = "";
			prd_unit.Text = "";
			rate.Text = "";
			qty.Text = "";
			rt.Text = "";
			amt.Text = "";
			billno.Text = "";
			remarks.Text = "";
			moq.Text = "";

			var cartData = (sender as Button).CommandParameter as CartDetail;

			cDet = cartData;
			prdcode.Text = cartData.PRD_CODE;
			prdname.Text = cartData.PRD_NAME;
			prd_unit.Text = cartData.PRD_UNIT;
			billno.Text = cartData.BILLNO.ToString();
			rate.Text = cartData.RATE.ToString();
			remarks.Text = cartData.REMARKS;
			moq.Text = cartData.MOQ.ToString();

			// For example, unit "KG" and rate 120 give "KG @ ₹ 120.00/-".
			rt.Text = cartData.PRD_UNIT + " @ ₹ " + cartData.RATE.ToString("0.00;;#") + "/-";
			// Setting qty.Text next raises Qty_TextChanged, which replaces this with the real line
			// amount.
			amt.Text = "= ₹ 0.00";
			qty.Text = cartData.QUANTITY.ToString();
			qty.Focus();
		}

		private async void Update_Clicked(object sender, EventArgs e)
		{

			try
			{
				(sender as Button).IsEnabled = false;

				// The button stays disabled during the request, and each early return enables it
				// again.
				if (string.IsNullOrWhiteSpace(qty.Text))
				{
					await DisplayAlert(App.pTitle, "Please enter Quantity.", "Ok");
					qty.Focus();
					(sender as Button).IsEnabled = true;
					return;
				}

				// TryParse leaves 0 for unparsable text, so a non-numeric quantity counts as 0.
				int qty1 = 0;
				int.TryParse(qty.Text, out qty1);
				int moq1 = 0;
				int.TryParse(moq.Text, out moq1);

				if (qty1 < moq1)
				{
					DependencyService.Get<IMessage>().ShortAlert("Minimum order quantity for this product is " + moq.Text + ". Please add more quantity");
					qty.Focus();
					(sender as Button).IsEnabled = true;
					return;
				}

				// With moq 12, quantity 10 fails the check above, 30 fails here (30 % 12 = 6) and
				// 24 passes; moq 0 skips this check, so there is no division by zero.
				if (moq1 != 0 && qty1 % moq1 != 0)
				{
					DependencyService.Get<IMessage>().ShortAlert("Enter Quantity in Multiple of " + moq1.ToString());
					(sender as Button).IsEnabled = true;
					return;
				}

				// Sends the values OnMore placed in the overlay labels together with the edited
				// quantity.
				var _UserContent = new FormUrlEncodedContent(new[]
			  {
				new KeyValuePair<string, string>("unid", App.pDeviceId),
				new KeyValuePair<string, string>("prd_name", prdname.Text),
				new KeyValuePair<string, string>("remarks", remarks.Text),
				new KeyValuePair<string, string>("quantity", qty.Text),
				new KeyValuePair<string, string>("rate", rate.Text),
				new KeyValuePair<string, string>("prd_code", prdcode.Text),
				new KeyValuePair<string, string>("prd_unit", prd_unit.Text),
				new KeyValuePair<string, string>("billno", billno.Text)
			});

				string newUri = "http://203.0.113.10/JM/UpdateCart.aspx?" + _UserContent.ReadAsStringAsync().Result;

				var response = await _client.GetStringAsync(newUri);
				List<Dictionary<string, object>> resUpdateq = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
				byte res = byte.Parse(resUpdateq[0]["result"].ToString());

				// 0 means the user was rejected, 1 means success and triggers a refresh, and any
				// other value gets a generic message.
				switch (res)
				{
					case 0:
						DependencyService.Get<IMessage>().ShortAlert("Invalid User. Please check your subscription!");
						break;
					case 1:
						DependencyService.Get<IMessage>().ShortAlert("Cart Details updated Successfully!");
						getCart();
						break;
					default:
						DependencyService.Get<IMessage>().ShortAlert("Some Issue. Please try again.");
						break;
				}
				(sender as Button).IsEnabled = true;
				// The overlay closes after any server reply but stays open when an exception is
				// caught.
				booking.IsVisible = false;
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert(ex.Message);
				(sender as Button).IsEnabled = true;
			}
		}

		private void Close_Clicked(object sender, EventArgs e)
		{
			booking.IsVisible = false;
		}

		private void Qty_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Both factors default to 0 when blank or unparsable; quantity "3" at rate "12.5"
			// shows "= ₹ 37.50".
			float p = 0;
			float r = 0;
			if (!string.IsNullOrWhiteSpace(e.NewTextValue))
			{
				float.TryParse(e.NewTextValue, out p);
			}
			if (!string.IsNullOrWhiteSpace(rate.Text))
			{
				float.TryParse(rate.Text, out r);
			}
			float a = p * r;
			amt.Text = "= ₹ " + a.ToString("0.00");
		}

		protected override bool OnBackButtonPressed()
		{
			// The hardware back button closes the overlay first, and returning true consumes the
			// press.
			if (booking.IsVisible == true)
			{
				booking.IsVisible = false;
				return true;
			}
			return base.OnBackButtonPressed();
		}
	}
}

/*
 * Searches a remote service with the entered text, shows the results in a grouped list, and
 * refreshes a cart badge each time the page appears. Button_Clicked sorts results into Category,
 * Sub Category and Products groups by SEARCHORD 1, 2 and 3. Tapping a result or the cart opens a
 * modal page. The shared isTap flag ignores further taps until that push finishes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;

namespace ZALNOZA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Search : ContentPage
	{
		private bool isTap;

		public Search ()
		{
			InitializeComponent ();
			lstProduct.GroupHeaderTemplate = HeadingTemplate ();
			lstProduct.ItemTemplate = new DataTemplate (new ResultCellTemplate ().LoadDataTemplate);
		}

		protected override void OnAppearing()
		{
			GetCart ();
			base.OnAppearing ();
		}

		private async void GetCart()
		{
			try{
				// The badge is hidden before the request so an old count is not shown. Because the
				// catch is empty, any failure leaves it hidden.
				fcart.IsVisible = false;
				HttpClient httpClient = new HttpClient ();
				string requestUri = "unid=" + App.pDeviceId;
				string servicesJson = await httpClient.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + requestUri);
				List<Dictionary<string,object>> lst = JsonConvert.DeserializeObject <List<Dictionary<string,object>>>(servicesJson);
				// The count comes from CNT in the first row. It is parsed as a short, so a value
				// outside that range throws and the badge stays hidden.
				int itemsInCart = short.Parse(lst [0] [ "CNT" ].ToString ());
				if (itemsInCart != 0) {
					cart.Text = itemsInCart.ToString();
					fcart.IsVisible = true;
				}else
					fcart.IsVisible = false;
			}catch(Exception ex) {
			}
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			try{
				// Blank or whitespace-only text raises an alert and returns before any request is
				// made.
				if(String.IsNullOrWhiteSpace(searchText.Text)) {
					await DisplayAlert (App.pTitle, "Please enter Search Text.", "Ok");
					searchText.Focus ();
					return;
				}
				popup.IsVisible = true;
				activityIndicator.IsRunning = true;
				HttpClient httpClient = new HttpClient ();
				string queryString = "unid=" + App.pDeviceId;
				queryString = queryString + "&type=M";
				// The text is escaped so that spaces or ampersands cannot split the query string.
				queryString = queryString + "&cnd=" + Uri.EscapeDataString(searchText.Text);
				string servicesJson = await httpClient.GetStringAsync("http://203.0.113.10/JM//Miscsearch.aspx?" + queryString);
				List<ProductDet> results = JsonConvert.DeserializeObject <List<ProductDet>>(servicesJson);
				// If there are no results, the list is swapped for the nodet message instead of
				// showing empty groups.
				if (results.LongCount () != 0) {
					List<ProductDetGrp> pdetGroup = new List<ProductDetGrp>();
					// Each group is added only if it has items, always in the order Category, Sub
					// Category, Products. Rows with any other SEARCHORD appear in no group.
					List<ProductDet> catgList = results.Where (c => c.SEARCHORD==1).ToList<ProductDet>();
					if (catgList.Count != 0) {
						ProductDetGrp catgGrp = new ProductDetGrp ();
						catgGrp.Heading = "Category";
						foreach(ProductDet itm in catgList){
							catgGrp.Add (itm);
						}
						pdetGroup.Add (catgGrp);
					}
					List<ProductDet> subCatgList = results.Where (c => c.SEARCHORD == 2).ToList<ProductDet> ();
					if (subCatgList.Count != 0) {
						ProductDetGrp subCatgGrp = new ProductDetGrp ();
						subCatgGrp.Heading = "Sub Category";
						foreach(ProductDet itm in subCatgList){
							subCatgGrp.Add (itm);
						}
						pdetGroup.Add (subCatgGrp);
					}
					var prdList = results.Where (c => c.SEARCHORD == 3).ToList<ProductDet> ();
					if (prdList.Count != 0) {
						ProductDetGrp prdGrp = new ProductDetGrp ();
						prdGrp.Heading = "Products";
						foreach(ProductDet itm in prdList){
							prdGrp.Add (itm);
						}
						pdetGroup.Add (prdGrp);
					}
					lstProduct.ItemsSource = pdetGroup;
					lstProduct.IsVisible = true;
					nodet.IsVisible = false;
				} else {
					lstProduct.IsVisible = false;
					nodet.IsVisible = true;
				}
				// The popup and spinner are turned off both here and in the catch, so the overlay
				// goes away after a failure too.
				popup.IsVisible = false;
				activityIndicator.IsRunning = false;
			}catch(Exception ex){
				popup.IsVisible = false;
				activityIndicator.IsRunning = false;
			}
		}

		async void Cart_Clicked(object sender, EventArgs e)
		{
			if(isTap)
				return;
			isTap = true;
			await Navigation.PushModalAsync (new NavigationPage (new Cart()), false);
			isTap = false;
		}

		async void LstProduct_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if(isTap)
				return;
			isTap = true;
			var item = e.Item as ProductDet;
			// For orders 1 and 2, the code and name are joined with the "`!~" separator. Order 3
			// passes the product code, the product name and the search text. Any other value opens
			// nothing.
			switch (item.SEARCHORD) {
			case 1:
				await Navigation.PushModalAsync (new NavigationPage (new SubCatg(item.CCODE + "`!~" + item.NAME,true)), false);
				break;
			case 2:
				await Navigation.PushModalAsync (new NavigationPage (new Product(item.CCODE + "`!~" + item.NAME, "I" ,true)), false);
				break;
			case 3:
				await Navigation.PushModalAsync(new NavigationPage(new PDetail(item.PRD_CODE, item.PRD_NAME,0,searchText.Text, true)), false);
				break;
			}
			isTap = false;
		}

		protected override bool OnBackButtonPressed ()
		{
			// Assumes this page sits in a NavigationPage inside Dashboard. Returning true keeps
			// the default back action from running.
			var dashBoard = ((this.Parent as NavigationPage).Parent as TabbedPage) as Dashboard;
			dashBoard.ShowHome ();
			return true;
		}
	}
}

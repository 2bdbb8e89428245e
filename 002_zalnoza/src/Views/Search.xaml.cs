using System;
using System.Net;
using System.Net.Http;

using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Plugin.Connectivity;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.DeviceInfo;

using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Search : ContentPage
	{
		public ObservableCollection<Product> lstSource { get; set; }

        public Search()
		{		
			InitializeComponent ();
			
			activityIndicator.IsVisible = false;

            searchText.Text = ObjAu.strSearch;
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		void Cart_Clicked(object sender, EventArgs e)
		{
			DependencyService.Get<ICurrentActivity>().GetCurrentActivity().StartActivity(typeof(Cart));
		}

		void Button_Clicked(object sender, EventArgs e)
		{
			if (CrossConnectivity.Current.IsConnected == false)
				DisplayAlert("Alert", "Please connect to internet", "Ok");
			else
			{
                nodet.IsVisible = false;
				Search1();
			}
		}

		async void Search1()
		{
			activityIndicator.IsVisible = true;
			popup.IsVisible = true;

			ObjAu.bUpdateData = false;

			try
			{
				Uri uriSearch = new Uri(uriBase.strUri + "searchproductsion");

				Searchproduct product = new Searchproduct();
				product.search = searchText.Text;

				using (HttpClient client = new HttpClient())
				using (HttpResponseMessage response = await HttpRequest.httppostrequestAsync(client, uriSearch, product))
				using (HttpContent content = response.Content)
				{
					string strData = await content.ReadAsStringAsync();
					var result = JsonConvert.DeserializeObject<dynamic>(strData);
					
					Productrs bj = Newtonsoft.Json.JsonConvert.DeserializeObject<Productrs>(strData);
					var current = Connectivity.NetworkAccess;
					if (current != NetworkAccess.Internet)
					{
                       await DisplayAlert("Alert", "Please connect to internet1", "Ok");					                        
					} 

					if (response.StatusCode == HttpStatusCode.OK)
					{

						for (int i = 0; i < bj.productrs.Count; i++)
						{
							for (int j = 0; j < bj.productrs[i].productitems.Count; j++)
							{
								char ch = '"';
								var startCharPos = bj.productrs[i].productitems[j].description.IndexOf(ch);
								if (startCharPos >= 0)
								{
									var lastCharPos = bj.productrs[i].productitems[j].description.LastIndexOf(ch);
									int tolength = lastCharPos - startCharPos;

									if (tolength >= 0)
									{
										string result1 = bj.productrs[i].productitems[j].description.Substring(startCharPos, lastCharPos - startCharPos);
										char ch2 = '"';
										string toRemove = ch2.ToString();
										bj.productrs[i].productitems[j].description = result1.Replace(toRemove, "");
									}
								}
								char ch1 = ':';
								var startCharPos1 = bj.productrs[i].productitems[j].description.IndexOf(ch1);
								if (startCharPos1 >= 0)
								{
									var lastCharPos = bj.productrs[i].productitems[j].description.LastIndexOf(ch1);
									int tolength = lastCharPos - startCharPos1;

									if (tolength >= 0)
									{
										string result1 = bj.productrs[i].productitems[j].description.Substring(startCharPos1, lastCharPos - startCharPos1);
										char ch2 = ':';
										string toRemove = ch2.ToString();
										bj.productrs[i].productitems[j].description = result1.Replace(toRemove, "");
									}
								}
								char ch12 = '}';
								var startCharPos12 = bj.productrs[i].productitems[j].description.IndexOf(ch12);
								if (startCharPos12 >= 0)
								{
									var lastCharPos = bj.productrs[i].productitems[j].description.LastIndexOf(ch12);
									int tolength = lastCharPos - startCharPos12;

									if (tolength >= 0)
									{
										string result1 = bj.productrs[i].productitems[j].description.Substring(startCharPos12, lastCharPos - startCharPos12);
										char ch2 = '}';
										string toRemove = ch2.ToString();
										bj.productrs[i].productitems[j].description = result1.Replace(toRemove, "");
									}
								}
								char ch3 = '"';
								var startCharPos3 = bj.productrs[i].productitems[j].name.IndexOf(ch3);
								if (startCharPos3 >= 0)
								{
									var lastCharPos = bj.productrs[i].productitems[j].name.LastIndexOf(ch3);
									int tolength = lastCharPos - startCharPos3;

									if (tolength >= 0)
									{
										string result1 = bj.productrs[i].productitems[j].name.Substring(startCharPos3, lastCharPos - startCharPos3);
										char ch2 = '"';
										string toRemove = ch2.ToString();
										bj.productrs[i].productitems[j].name = result1.Replace(toRemove, "");
									}
								}

                                bj.productrs[i].productitems[j].Sellsts = "False";
                                if (bj.productrs[i].productitems[j].sellername == ObjAu.displayname)
                                    bj.productrs[i].productitems[j].Sellsts = "True";
							}
						}

						if (bj.productrs.Count > 0)
						{
							lstProduct.IsVisible = true;

							nodet.IsVisible = false;

							lstProduct.ItemsSource = bj.productrs;
						}
						else
						{
							lstProduct.IsVisible = false;

							nodet.IsVisible = true;
						}
					}
					else
					{
						lstProduct.IsVisible = false;

						nodet.IsVisible = true;
					}
				}
			}
			catch (Exception ex) { }

			activityIndicator.IsVisible = false;
			popup.IsVisible = false;
		}

		void LstProduct_ItemTapped(object sender, ItemTappedEventArgs e)
		{
            if (ObjAu.userdt == null || ObjAu.userdt.userrs.Count == 0)
            {
                DependencyService.Get<ICurrentActivity>().GetCurrentActivity().StartActivity(typeof(Login));
            } else
            {
                var grpitm = (Productrs)e.Item;

                for (int i = 0; i < ObjAu.productsdel.Count; i++)
                {
                    if (grpitm.prdid == ObjAu.productsdel[i].productid)
                    {
                        ObjAu.strProductid = grpitm.prdid;

                        if (ObjAu.productsdel[i].Sellsts != "True")
                        {
                            ObjAu.strSellerid = ObjAu.productsdel[i].seller;

                            DependencyService.Get<ICurrentActivity>().GetCurrentActivity().StartActivity(typeof(DescriptionPage));
                        }
                        else
                        {
                            ObjAu.ovxp = 0.0;
                            ObjAu.ovyp = 0.0;

                            DependencyService.Get<ICurrentActivity>().GetCurrentActivity().StartActivity(typeof(ModifyProduct));
                        }
                        break;
                    }
                }
            }
        }
	}

}

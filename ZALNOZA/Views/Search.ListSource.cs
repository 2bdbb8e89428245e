/*
 * Gives the Search page a public, settable ObservableCollection of Product items, which raises
 * change notifications when items are added or removed.
 */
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
		/// <summary>
		/// This auto-property has no initializer, so it stays null until something assigns it.
		/// </summary>
		public ObservableCollection<Product> lstSource { get; set; }
	}

}

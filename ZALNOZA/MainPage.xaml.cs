/*
 * Start-up page that decides where the app goes next. On each appearance it attaches a push-token
 * refresh handler, clears the image cache, then asks the server about this device id. A result of
 * 1 stores the user's name and id and compares the server's version for this platform with the
 * app's own. A match opens Dashboard; a mismatch offers or forces an update through the link the
 * server returned. Any other result opens Register, and a failed request or no connection opens
 * NetConnection; EmbeddedImage is a XAML markup extension that turns a resource id into an image
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.PushNotification;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZALNOZA
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Client used by the user check; the token handler below builds its own.
        /// </summary>
        HttpClient _client = new HttpClient();
        public MainPage()
        {
            InitializeComponent();
            Title = "ZALNOZA";
        }

        protected override void OnAppearing()
        {
            // ClearCache and ChkUser are async void, so OnAppearing returns before either
            // finishes, while the handler is attached before ChkUser replaces the main page.
            UpdateRegid();
            ClearCache();
            ChkUser();
            base.OnAppearing();
        }

        private void UpdateRegid()
        {
            // Runs when the push plugin reports a new token: Android tokens go to App.pRegid,
            // every other platform to App.pApnsid, and both fields are sent each time alongside
            // the device id.
            CrossPushNotification.Current.OnTokenRefresh += async (s, p) =>
            {
                if (Device.RuntimePlatform == "Android")
                {
                    App.pRegid = p.Token;
                }
                else
                {
                    App.pApnsid = p.Token;
                }

                try
                {
                    if (App.ChkConnection())
                    {
                        string pData = "unid=" + App.pDeviceId;
                        pData = pData + "&regid=" + App.pRegid;
                        pData = pData + "&apnsid=" + App.pApnsid;

                        HttpClient httpClient = new HttpClient();
                        // The parsed reply is never read, so only the request matters; network or
                        // JSON errors end in the empty catch.
                        var response1 = await httpClient.GetStringAsync($"http://203.0.113.10/JM//UpdateRegId.aspx?" + pData);
                        var NewSetData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response1);
                    }
                }
                catch (Exception)
                {

                }
            };
        }

        private async void ChkUser()
        {
            string appurl = "";
            // The user check waits for this 100 ms shrink of the splash icon.
            await SplashIcon.ScaleTo(0.5, 100, Easing.CubicInOut);
            if (App.ChkConnection())
            {
                try
                {
                    var response = await _client.GetStringAsync($"http://203.0.113.10/JM//ChkUid.aspx?unid=" + App.pDeviceId);
                    var PostData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(response);
                    // Only the first row is read; an empty list, missing key or non-numeric result
                    // throws and lands in the catch, which shows NetConnection.
                    byte result = byte.Parse(PostData[0]["result"].ToString());

                    if (result == 1)
                    {
                        Application.Current.Properties[App.pAppName + "_username"] = PostData[0]["name"];
                        App.pId = int.Parse(PostData[0]["id"].ToString());
                        string com_upd = "";
                        if (Device.RuntimePlatform == "Android")
                        {
                            appurl = PostData[0]["android"].ToString();
                            string SetVer = PostData[0]["android_version"].ToString();
                            string AppVer = App.pAndroid_Version.ToString();
                            com_upd = PostData[0]["android_compupd"].ToString();

                            // Versions are compared as text, so any difference, such as server "3"
                            // against app "2", counts as a new version, not only a higher one.
                            if (SetVer == AppVer)
                            {
                                Application.Current.MainPage = new Dashboard();
                            }
                            else
                            {
                                // A flag of "0" makes the update optional: Yes opens the link, No
                                // continues to Dashboard. Any other value forces it: after the
                                // single Ok button the link opens and the page stays as it is.
                                if (com_upd == "0")
                                {
                                    if (await DisplayAlert(ZALNOZA.App.pTitle, "New Version Available!! Do you want to Update Now?", "Yes", "No"))
                                    {
                                        DownloadUpdate(appurl);
                                    }
                                    else
                                    {
                                        Application.Current.MainPage = new Dashboard();
                                    }
                                }
                                else
                                {
                                    await ShowMessage(ZALNOZA.App.pTitle, "Please Update Now.", "Ok", () =>
                                    {
                                        DownloadUpdate(appurl);
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Same flow as Android, using the ios fields and App.piOS_Version.
                            appurl = PostData[0]["ios"].ToString();
                            string SetVer = PostData[0]["ios_version"].ToString();
                            com_upd = PostData[0]["ios_compupd"].ToString();

                            string AppVer = App.piOS_Version.ToString();

                            if (SetVer == AppVer)
                            {
                                Application.Current.MainPage = new Dashboard();
                            }
                            else
                            {
                                if (com_upd == "0")
                                {
                                    if (await DisplayAlert(ZALNOZA.App.pTitle, "New Version Available!! Do you want to Update Now?", "Yes", "No"))
                                    {
                                        DownloadUpdate(appurl);
                                    }
                                    else
                                    {
                                        Application.Current.MainPage = new Dashboard();
                                    }
                                }
                                else
                                {
                                    await ShowMessage(ZALNOZA.App.pTitle, "Please Update Now.", "Ok", () =>
                                    {
                                        DownloadUpdate(appurl);
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any result other than 1 passes the result code and the whole reply to
                        // Register.
                        Application.Current.MainPage = new NavigationPage(new ZALNOZA.Register(result, PostData));
                    }
                }
                catch (System.Exception)
                {
                    // A failed request or bad reply passes this page to NetConnection; the
                    // no-connection branch below passes nothing.
                    Application.Current.MainPage = new NavigationPage(new NetConnection(this));
                }
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new NetConnection());
            }
        }

        private async void ClearCache()
        {
            // Invalidates every FFImageLoading cache type, so images are loaded again.
            await FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);
        }

        private async void DownloadUpdate(string uri)
        {
            // Hands the update link to the system, which opens it in whatever app handles that
            // URI.
            await Launcher.OpenAsync(uri);
        }

        /// <summary>
        /// Waits for the one-button alert to close, then runs the callback; a null callback is
        /// skipped.
        /// </summary>
        public async Task ShowMessage(string title, string message, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }
    }

    /// <summary>
    /// Lets XAML give the resource id as the element's content instead of a named attribute.
    /// </summary>
    [ContentProperty(nameof(ResourceId))]
    internal class EmbeddedImage : IMarkupExtension
    {
        public string ResourceId { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A blank or whitespace id yields null, so no resource lookup is made.
            return string.IsNullOrWhiteSpace(ResourceId) ? null : ImageSource.FromResource(ResourceId);
        }
    }
}

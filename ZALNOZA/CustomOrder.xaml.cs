/*
 * Places a custom order for a product not in the catalogue and shows a cart-count badge. Each time
 * the page appears it fetches this device's cart count and shows the badge only when the count is
 * nonzero. The user can attach a photo from the camera or the gallery, then enter a name and a
 * quantity. Saving sends the details as a GET query; if the server returns a nonzero result and a
 * photo has been displayed, the photo is uploaded as multipart form data, named after that result.
 * The picked file is kept in _mediaFile for the upload, while cStream only marks that a photo was
 * shown.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using Plugin.Media.Abstractions;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomOrder : ContentPage
    {
        /// <summary>
        /// Shared by the three navigation handlers: it is set before navigating and cleared
        /// afterwards, so a second tap during a navigation returns early instead of navigating
        /// twice.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Assigned only inside the image-source factory, when the image control opens the photo.
        /// OnSaveOrder treats a non-null value as "a photo is attached".
        /// </summary>
        Stream cStream;
        /// <summary>
        /// The last photo taken or picked. UploadImageAsync opens a fresh stream from it rather
        /// than reusing cStream.
        /// </summary>
        MediaFile _mediaFile;
        public CustomOrder()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Running this on every appearance refreshes the badge after the user returns from the
            // Cart modal.
            GetCart();
            base.OnAppearing();
        }


        async void GetCart()
        {
            try
            {
                // Hidden first so that any failure below, which the empty catch swallows, leaves
                // the badge hidden.
                fcart.IsVisible = false;
                HttpClient client = new HttpClient();

                String uriparam = "unid=" + App.pDeviceId;
                String CntData = await client.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + uriparam);
                // The reply is expected to be a JSON array whose first object holds CNT; for
                // example [{"CNT":"3"}] sets the badge text to "3".
                var CntItm = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(CntData);
                // An empty array, a missing key or a value outside the Int16 range throws, and the
                // catch leaves the badge hidden.
                int cntitm = (Int16.Parse(CntItm[0]["CNT"].ToString()));
                if (cntitm != 0)
                {
                    cart.Text = cntitm.ToString();
                    fcart.IsVisible = true;
                }
                else
                {
                    fcart.IsVisible = false;
                }
            }
            catch (Exception ex)
            {

            }
        }
        async void Cart_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap)
            {
                return;
            }
            isTap = true;
            // The false argument turns off the push animation; isTap is cleared only after the
            // push completes.
            await this.Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }
        async void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            if (isTap)
            {
                return;
            }
            isTap = true;
            await Navigation.PopModalAsync();
            isTap = false;

        }

        private async void EditImage(Object sender, EventArgs e)
        {
            // Any answer other than "Cancel" or "Camera" falls through to the gallery branch.
            var action = await DisplayActionSheet(App.pAppName + " Choose Image", "Cancel", null, "Camera", "Gallery");
            if (action != "Cancel")
            {
                try
                {

                    MediaFile mFile;
                    if (action == "Camera")
                    {
                        await CrossMedia.Current.Initialize();

                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("No camera available.");
                            return;
                        }
                        var cam = CrossMedia.Current;

                        // The photo is saved under a folder named after the app and a file named
                        // after App.pId, and is scaled so that its longer side is at most 1024
                        // pixels.
                        var camPhotoOptions = new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            Directory = App.pAppName,
                            Name = App.pId.ToString() + ".jpg",
                            PhotoSize = PhotoSize.MaxWidthHeight,
                            CustomPhotoSize = 50,
                            CompressionQuality = 80,
                            DefaultCamera = CameraDevice.Rear,
                            MaxWidthHeight = 1024,
                            RotateImage = false
                        };

                        mFile = await cam.TakePhotoAsync(camPhotoOptions);
                        // TakePhotoAsync gives null when no photo comes back, for example when the
                        // user backs out of the camera.
                        if (mFile == null)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Cannot Load Image");
                            return;
                        }
                        _mediaFile = mFile;
                        DependencyService.Get<IMessage>().ShortAlert("Image Loaded Sucessfully");

                        // The factory runs lazily whenever the image loads. It opens a new stream
                        // each time and stores it in cStream, so cStream stays null until the
                        // photo is actually displayed.
                        img.Source = ImageSource.FromStream(() =>
                        {
                            cStream = mFile.GetStream();
                            return cStream;
                        });
                    }
                    else
                    {
                        await CrossMedia.Current.Initialize();
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Permission not granted to photos.");
                            return;
                        }

                        // Gallery photos are scaled to 80 percent of their size and recompressed
                        // at quality 80, keeping their metadata.
                        mFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Custom,
                            CustomPhotoSize = 80,
                            CompressionQuality = 80,
                            SaveMetaData = true,
                            RotateImage = false,

                        });


                        if (mFile == null)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Cannot Load Image");
                            return;
                        }
                        _mediaFile = mFile;
                        DependencyService.Get<IMessage>().ShortAlert("Image Loaded Sucessfully");

                        img.Source = ImageSource.FromStream(() =>
                        {
                            cStream = mFile.GetStream();
                            return cStream;
                        });
                    }
                }
                catch (Exception ex)
                {
                }
            }


        }

        /// <summary>
        /// DisplayAlert is not awaited, so the alert appears while the method returns. Only the
        /// first failing check is reported, because each later check is skipped once dataerr is
        /// set.
        /// </summary>
        void OnSave(object sender, System.EventArgs e)
        {
            bool dataerr = false;

            if ((string.IsNullOrWhiteSpace(prd_name.Text)))
            {

                DisplayAlert(App.pTitle, "Please enter Product Name.", "Ok");
                dataerr = true;
            }

            if (!dataerr)
            {
                int strqty = 0;
                // TryParse leaves 0 when parsing fails, so empty, non-numeric and "0" entries are
                // all rejected alike; a negative number passes this check.
                int.TryParse(qty.Text, out strqty);
                if (strqty == 0)
                {
                    DisplayAlert(App.pTitle, "Please enter Quantity.", "Ok");
                    dataerr = true;
                }

            }



            if (!dataerr)
            {
                OnSaveOrder();
            }
        }



        private async void OnSaveOrder()
        {

            // The popup stays up until one of the branches below hides it. In the upload path,
            // SaveImage hides it instead.
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;

            try
            {
                HttpClient client = new HttpClient();
                String uriparam = "unid=" + App.pDeviceId;
                // Each value is URL-escaped, and ?? "" turns an empty field into an empty
                // parameter. The rate parameter is always sent empty.
                uriparam = uriparam + "&prd_name=" + Uri.EscapeDataString(prd_name.Text ?? "");
                uriparam = uriparam + "&remarks=" + Uri.EscapeDataString(remarks.Text ?? "");
                uriparam = uriparam + "&quantity=" + Uri.EscapeDataString(qty.Text ?? "");
                uriparam = uriparam + "&rate=";
                String prddata = await client.GetStringAsync("http://203.0.113.10/JM//CustomOrder.aspx?" + uriparam);
                // The spinner stops as soon as the reply arrives, but the popup stays visible
                // until a branch below hides it.
                activityIndicator.IsRunning = false;
                var item = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(prddata);

                // A nonzero result means the order was stored, and that value names the image; for
                // example, result "125" uploads the photo as "125.jpg".
                if (item[0]["result"].ToString() != "0")
                {
                    if (cStream != null)
                    {
                        // SaveImage is not awaited, so OnSaveOrder returns while the upload is
                        // still running.
                        SaveImage(item[0]["result"].ToString());
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Thanks you for your Order. We shall get back to you soon.");
                        activityIndicator.IsRunning = false;
                        popup.IsVisible = false;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("Details not saved");
                    activityIndicator.IsRunning = false;
                    popup.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("Details not saved");
                activityIndicator.IsRunning = false;
                popup.IsVisible = false;
            }
        }
        /// <summary>
        /// Whether the upload succeeds, fails or throws, this method hides the popup and stops the
        /// spinner at the end.
        /// </summary>
        async void SaveImage(string rbillno)
        {
            try
            {

                if (await UploadImageAsync(rbillno + ".jpg", "UploadCustImg.aspx"))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Ordr saved Sucessfully");
                    activityIndicator.IsRunning = false;
                    popup.IsVisible = false;

                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("Order saved. Image not saved");
                }

                activityIndicator.IsRunning = false;
                popup.IsVisible = false;
            }
            catch (Exception e)
            {

                activityIndicator.IsRunning = false;
                popup.IsVisible = false;
            }

        }
        /// <summary>
        /// Returns true only when the reply's first object has a result of "1". A network error, a
        /// non-success status (through EnsureSuccessStatusCode), malformed JSON or a null
        /// _mediaFile all end in false.
        /// </summary>
        async Task<bool> UploadImageAsync(String fileName, String urlpage)
        {
            try
            {
                var stream = _mediaFile.GetStream();
                MultipartFormDataContent form = new MultipartFormDataContent();
                // The field name is sent with literal quotes, and fileName sets the uploaded
                // file's name.
                form.Add(new StreamContent(stream), "\"file\"", fileName);
                HttpClient client = new HttpClient();
                var response = await client.PostAsync((new Uri("http://203.0.113.10/JM/" + urlpage)), form);

                response.EnsureSuccessStatusCode();
                var reply = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(reply)[0]["result"].ToString() == "1";



            }
            catch (Exception e)
            {
                return false;

            }
        }

        void Home_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap)
            {
                return;
            }
            isTap = true;
            // This replaces the root page instead of pushing, which discards the current stack,
            // including this modal page.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}

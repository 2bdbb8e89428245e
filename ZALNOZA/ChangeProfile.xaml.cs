/*
 * Shows the current user's profile and lets them edit it. The constructor puts up a busy overlay
 * and starts GetUser, which loads the user's details from a web endpoint keyed by the device id,
 * fills the entry fields and then hides the overlay. OnAppearing refreshes the cart badge each
 * time the page shows. EditImage takes a photo from the camera or gallery, keeps it in _mediaFile
 * and swaps the edit button for a save button; SaveImage then uploads that file through
 * UploadImageAsync. OnSave checks the mobile number, email and company name before OnSaveUser
 * sends every field back as query parameters.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeProfile : ContentPage
    {
        /// <summary>
        /// Set while a navigation handler runs, so a second tap during its await returns at once.
        /// Cart_Clicked, Back_Tapped and Home_Clicked all share this one flag.
        /// </summary>
        private bool isTap;
        /// <summary>
        /// Holds the latest stream opened by the image-source factory in EditImage; each time the
        /// image control calls that factory, a new stream from the file replaces it.
        /// </summary>
        Stream cStream;
        /// <summary>
        /// The photo chosen in EditImage, read again by UploadImageAsync. If no photo was chosen,
        /// the upload throws inside its try and reports failure.
        /// </summary>
        private MediaFile _mediaFile;
        public ChangeProfile()
        {
            InitializeComponent();
            // The overlay and spinner stay up until GetUser finishes, since GetUser hides them
            // after its catch whether the load worked or not.
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            // GetUser is async void, so the constructor returns before the data arrives and the
            // fields fill in later.
            GetUser();
        }

        protected override void OnAppearing()
        {
            // Runs on each appearance rather than once in the constructor, so the badge can be
            // refreshed whenever the page shows again.
            GetCart();
            base.OnAppearing();
        }

        async void GetCart()
        {
            try
            {
                // The badge is hidden before the request, so a failed request or parse leaves it
                // hidden because the catch does nothing.
                fcart.IsVisible = false;
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                string pageparams = "unid=" + App.pDeviceId;
                var data = await httpClient.GetStringAsync("http://203.0.113.10/JM/getCart.aspx?" + pageparams);
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>>(data.ToString());
                // Expects a JSON array whose first object has a CNT field; for example
                // [{"CNT":"3"}] shows "3" on the badge. An empty array, a missing key or a count
                // too large for a short throws, and the empty catch leaves the badge hidden.
                short cartcnt = System.Convert.ToInt16(obj[0]["CNT"].ToString());
                if (cartcnt != 0)
                {
                    cart.Text = cartcnt.ToString();
                    fcart.IsVisible = true;
                }
                else
                    fcart.IsVisible = false;
            }
            catch (Exception e) { }
        }

        async void GetUser()
        {
            try
            {
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                string pageparams = "unid=" + App.pDeviceId;
                var data = await httpClient.GetStringAsync("http://203.0.113.10/JM//getuser.aspx?" + pageparams);
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>>(data.ToString());
                // An empty IMG value falls back to the bundled image. Otherwise a remote image is
                // used, with a ten-second cache validity so a cached copy is soon replaced when
                // the server picture changes. A JSON null here makes ToString throw, and none of
                // the fields are filled.
                if (string.IsNullOrEmpty(obj[0]["IMG"].ToString()))
                    userimg.Source = ImageSource.FromFile("noimg.png");
                else
                    userimg.Source = new UriImageSource { Uri = new Uri(obj[0]["IMG"].ToString()), CachingEnabled = true, CacheValidity = new System.TimeSpan(0, 0, 10) };
                // Fields are filled in this order, so a missing key throws at that field and
                // leaves it and all later ones unfilled.
                mobno.Text = obj[0]["MOBNO"].ToString();
                email.Text = obj[0]["EMAIL"].ToString();
                compname.Text = obj[0]["COMPNAME"].ToString();
                add1.Text = obj[0]["PAR_ADD1"].ToString();
                add2.Text = obj[0]["PAR_ADD2"].ToString();
                add3.Text = obj[0]["PAR_ADD3"].ToString();
                area.Text = obj[0]["AREA"].ToString();
                city.Text = obj[0]["CITY"].ToString();
                pin.Text = obj[0]["PIN"].ToString();
                state.Text = obj[0]["STATE"].ToString();
                reference.Text = obj[0]["REF"].ToString();
                gstin.Text = obj[0]["GSTIN"].ToString();
                transport.Text = obj[0]["TRANSPORT"].ToString();
                remarks.Text = obj[0]["REMARKS"].ToString();
            }
            catch (Exception e) { }
            // Placed after the try/catch so the overlay is cleared on success and on failure
            // alike.
            activityIndicator.IsRunning = false;
            popup.IsVisible = false;
        }

        async void Cart_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            // The flag is cleared only after the push completes, so taps during the push are
            // ignored; the push is not animated.
            await Navigation.PushModalAsync(new NavigationPage(new ZALNOZA.Cart()), false);
            isTap = false;
        }

        async void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            // Closes this modal page; the guard stops a double tap from popping two pages.
            await Navigation.PopModalAsync();
            isTap = false;
        }

        async void EditImage(System.Object sender, System.EventArgs e)
        {
            // The sheet returns the pressed button's text. Any result other than exactly "Cancel"
            // or "Camera" falls through to the gallery branch.
            string action = await DisplayActionSheet(App.pAppName + " Choose Image", "Cancel", null, "Camera", "Gallery");
            if (action == "Cancel")
                return;
            else
            {
                // Save stays hidden until a new photo loads, so an abandoned attempt does not
                // offer to upload anything.
                saveimg.IsVisible = false;
                editimg.IsVisible = true;
                try
                {
                    if (action == "Camera")
                    {
                        var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                        // Asks for permission only when it is not already granted.
                        if (cameraStatus != PermissionStatus.Granted)
                            cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                        // An Unknown status neither continues nor alerts; any other status that is
                        // not granted shows "Permission Denied".
                        if (cameraStatus == PermissionStatus.Granted)
                        {
                            await CrossMedia.Current.Initialize();
                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("No camera available.");
                                return;
                            }
                            // The capture is named after App.pId in a folder named after the app.
                            // It uses the front camera by default, caps the longest side at 500
                            // pixels and uses compression quality 50.
                            var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                            {
                                Directory = App.pAppName,
                                Name = App.pId.ToString() + ".jpg",
                                PhotoSize = PhotoSize.MaxWidthHeight,
                                CustomPhotoSize = 50,
                                CompressionQuality = 50,

                                DefaultCamera = CameraDevice.Front,
                                MaxWidthHeight = 500,
                                RotateImage = false,
                            });
                            // Plugin.Media returns null when the user backs out of the camera.
                            if (file == null)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("Cannot Load Image");
                                return;
                            }
                            _mediaFile = file;
                            saveimg.IsVisible = true;
                            editimg.IsVisible = false;
                            DependencyService.Get<IMessage>().ShortAlert("Image Loaded Sucessfully");
                            // FromStream takes a factory that the image control calls when it
                            // loads, opening a fresh stream from the file each time and storing it
                            // in cStream.
                            userimg.Source = ImageSource.FromStream(() =>
                            {
                                cStream = file.GetStream();
                                return cStream;
                            });
                        }
                        else if (cameraStatus != PermissionStatus.Unknown)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Permission Denied");
                            return;
                        }
                    }
                    else
                    {
                        await CrossMedia.Current.Initialize();
                        // Only checks whether picking is supported; no runtime permission is
                        // requested in this branch, despite the alert text.
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Permission not granted to photos.");
                            return;
                        }
                        // With PhotoSize.Custom, a CustomPhotoSize of 50 scales the picked image
                        // to half its original size, with compression quality 50.
                        var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Custom,
                            CustomPhotoSize = 50,
                            CompressionQuality = 50,
                            SaveMetaData = true,
                            RotateImage = false
                        });
                        if (file == null)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("Cannot Load Image");
                            return;
                        }

                        // Same effects as the camera branch, except the alert appears before the
                        // buttons are swapped.
                        _mediaFile = file;
                        DependencyService.Get<IMessage>().ShortAlert("Image Loaded Sucessfully");
                        saveimg.IsVisible = true;
                        editimg.IsVisible = false;
                        userimg.Source = ImageSource.FromStream(() =>
                        {
                            cStream = file.GetStream();
                            return cStream;
                        });
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        async void SaveImage(System.Object sender, System.EventArgs e)
        {
            try
            {
                popup.IsVisible = true;
                activityIndicator.IsRunning = true;

                // Uses the same App.pId-based file name as the camera capture; the server page is
                // passed in so the upload helper is not tied to one endpoint.
                if (await UploadImageAsync(App.pId.ToString() + ".jpg", "updProfilePic.aspx"))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Image Loaded Sucessfully");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("Image not saved");
                }
                // The overlay is hidden on both the success and exception paths. The buttons are
                // reset after either, so a new photo must be chosen before saving again.
                activityIndicator.IsRunning = false;
                popup.IsVisible = false;


            }
            catch (Exception ex)
            {
                activityIndicator.IsRunning = false;
                popup.IsVisible = false;
            }
            saveimg.IsVisible = false;
            editimg.IsVisible = true;
        }

        /// <summary>
        /// Posts _mediaFile as a multipart form with a single part named "file". It returns true
        /// only when the reply's first object has result equal to "1"; a non-success HTTP status, a
        /// parse error or a missing file all end in false.
        /// </summary>
        async System.Threading.Tasks.Task<Boolean> UploadImageAsync(string fileName, string urlpage)
        {
            try
            {
                var content = new System.Net.Http.MultipartFormDataContent();
                // Opens a separate stream for the upload, independent of the one used for display.
                content.Add(new System.Net.Http.StreamContent(_mediaFile.GetStream()), "\"file\"", fileName);
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                var uploadServiceBaseAddress = "http://203.0.113.10/JM/" + urlpage + "";
                var httpResponseMessage = await httpClient.PostAsync(uploadServiceBaseAddress, content);
                httpResponseMessage.EnsureSuccessStatusCode();
                var reply = await httpResponseMessage.Content.ReadAsStringAsync();
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>>(reply);
                return obj[0]["result"].ToString() == "1";
            }
            catch (Exception ex)
            { return false; }
        }
        /// <summary>
        /// The check flag records the first failed rule; once it is set, later checks are skipped,
        /// so only one alert is shown.
        /// </summary>
        void OnSave(System.Object sender, System.EventArgs e)
        {
            bool check = false;
            // The mobile number must not be blank, must not start with 0 or +, and must be at
            // least 10 characters long. For example, "98765" fails on length and "+919876543210"
            // fails on the plus; letters are not rejected.
            if (string.IsNullOrWhiteSpace(mobno.Text))
            {
                // DisplayAlert is not awaited, so validation carries on while the alert is
                // showing.
                DisplayAlert(App.pTitle, "Please enter Mobile No.", "Ok");
                check = true;
            }
            else if (mobno.Text.Substring(0, 1) == "0" || mobno.Text.Substring(0, 1) == "+" || mobno.Text.Length <= 9)
            {
                DisplayAlert(App.pTitle, "Please enter a valid 10 digit Mobile No. It should not start with 0 or + ", "Ok");
                check = true;
            }
            // Email is optional and is validated only when something was entered.
            if (!check && !string.IsNullOrEmpty(email.Text))
            {
                string emailaddress = email.Text;
                try
                {
                    // The regex match has a 250 ms timeout; a timeout counts as an invalid email.
                    check = !System.Text.RegularExpressions.Regex.IsMatch(emailaddress, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
                {
                    check = true;
                }
                if (check)
                {
                    DisplayAlert(App.pTitle, "Please enter a valid Email", "Ok");
                    check = true;
                }
            }
            if (!check)
            {
                // Company name must not be blank and must be at least five characters long,
                // counting spaces; "ACME" fails and "ACME Ltd" passes.
                if (string.IsNullOrWhiteSpace(compname.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter a valid Company Name.", "Ok");
                    check = true;
                }
                else if (compname.Text.Length < 5)
                {
                    DisplayAlert(App.pTitle, "Please enter a valid Company Name.", "Ok");
                    check = true;
                }
            }
            if (!check)
            {
                // OnSaveUser is async void, so OnSave returns before the save finishes.
                OnSaveUser();
            }
        }
        async void OnSaveUser()
        {
            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            try
            {
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                string pageparams = "unid=" + App.pDeviceId;
                // Each value is escaped and a null becomes an empty string; for example "A&B Co"
                // becomes "A%26B%20Co", so the ampersand cannot split the query.
                pageparams = pageparams + "&email=" + Uri.EscapeDataString(email.Text ?? "");
                pageparams = pageparams + "&compname=" + Uri.EscapeDataString(compname.Text ?? "");
                pageparams = pageparams + "&area=" + Uri.EscapeDataString(area.Text ?? "");
                pageparams = pageparams + "&city=" + Uri.EscapeDataString(city.Text ?? "");
                pageparams = pageparams + "&state=" + Uri.EscapeDataString(state.Text ?? "");
                pageparams = pageparams + "&ref=" + Uri.EscapeDataString(reference.Text ?? "");
                // The saletax and cst parameters are always sent empty.
                pageparams = pageparams + "&saletax=";
                pageparams = pageparams + "&cst=";
                pageparams = pageparams + "&pin=" + Uri.EscapeDataString(pin.Text ?? "");
                pageparams = pageparams + "&transport=" + Uri.EscapeDataString(transport.Text ?? "");
                pageparams = pageparams + "&remarks=" + Uri.EscapeDataString(remarks.Text ?? "");
                pageparams = pageparams + "&mobno=" + Uri.EscapeDataString(mobno.Text ?? "");
                pageparams = pageparams + "&par_add1=" + Uri.EscapeDataString(add1.Text ?? "");
                pageparams = pageparams + "&par_add2=" + Uri.EscapeDataString(add2.Text ?? "");
                pageparams = pageparams + "&par_add3=" + Uri.EscapeDataString(add3.Text ?? "");
                pageparams = pageparams + "&gstin=" + Uri.EscapeDataString(gstin.Text ?? "");
                var data = await httpClient.GetStringAsync("http://203.0.113.10/JM//UpdateUser.aspx?" + pageparams);
                // The spinner stops once the reply arrives, but the overlay stays up until the end
                // of the method.
                activityIndicator.IsRunning = false;
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>>(data.ToString());
                // Success is reported only when the first object's result is "1".
                if (obj[0]["result"].ToString() == "1")
                {
                    DependencyService.Get<IMessage>().ShortAlert("Details Saved successfully.");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("Details not saved");
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("Details not saved");
            }
            // Reached on both paths, so the overlay always clears.
            activityIndicator.IsRunning = false;
            popup.IsVisible = false;

        }

        void Home_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap)
                return;
            isTap = true;
            // Replaces the app's root page instead of pushing a page. The flag is set and cleared
            // within this one synchronous call.
            Application.Current.MainPage = new ZALNOZA.Dashboard();
            isTap = false;
        }
    }
}

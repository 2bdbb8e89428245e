/*
 * Shows a product's images in a swipeable card view and lets the user go back, go home, save the
 * current image or share it. Saving checks storage-write permission, then starts a platform
 * download service whose completion event reports the result. The cShare flag, set by the share
 * button before that download, makes the completion handler share the saved file instead of only
 * confirming the save. On non-Android platforms sharing skips the download and passes the image
 * URL directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALNOZA.Services;
using Xamarin.Essentials;
using System.IO;
namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductImg : ContentPage
    {
        /// <summary>
        /// Blocks a second navigation while one is still running, so double taps don't pop or
        /// replace the page twice.
        /// </summary>
        bool isTap = false;
        HttpClient _client = new HttpClient();
        string prd_code, prd_name;
        List<PrdImg> img1;
        int cIndex = 0;
        /// <summary>
        /// Set by Share_Tapped and read when the download completes; cleared after every download
        /// result.
        /// </summary>
        bool cShare = false;
        public ProductImg()
        {
            InitializeComponent();
        }
        public ProductImg(string rPrd_code, string rPrd_name, List<PrdImg> rImg)
        {
            InitializeComponent();
            this.prd_code = rPrd_code;
            this.prd_name = rPrd_name;
            this.Title = this.prd_name;
            title1.Text = prd_name;
            img1 = rImg;
            GetProduct();
        }

        /// <summary>
        /// Wraps the single image name in a one-item list tagged with the product code, so the rest
        /// of the page works the same as with a full list.
        /// </summary>
        public ProductImg(string rPrd_code,string rPrd_name,string rimgName)
        {
            InitializeComponent();
            this.prd_code = rPrd_code;
            this.prd_name = rPrd_name;
            this.Title = this.prd_name;
            title1.Text = prd_name;
            img1 = new List<PrdImg> { new PrdImg { PRD_IMG = rimgName, PRD_CODE = rPrd_code } };
            GetProduct();
        }
        void GetProduct()
        {
            // The card view's indices match positions in img1, which is what lets
            // ElementAt(cview.SelectedIndex) find the shown image.
            cview.ItemsSource = img1;
            cIndex = img1.Count;
        }

        private void Cview_ItemSwiped(PanCardView.CardsView view, PanCardView.EventArgs.ItemSwipedEventArgs args)
        {
        }

        async void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            // Flag is cleared only after PopAsync finishes.
            if (isTap) return;
            isTap = true;
            await Navigation.PopAsync();
            isTap = false;
        }

        void Download_Tapped(System.Object sender, System.EventArgs e)
        {
            DownloadFile();
        }
        async void DownloadFile()
        {
            try
            {
                // Asks the user only when the permission is not already granted.
                PermissionStatus result = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (result != PermissionStatus.Granted)
                {
                    result = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
                if (result == PermissionStatus.Granted)
                {
                        PrdImg cimg2 = img1.ElementAt(cview.SelectedIndex);
                    IDownload download = DependencyService.Get<IDownload>();
                    // Subscribes before starting the download so the result event is not missed;
                    // the handler removes itself, so repeated taps don't stack handlers, assuming
                    // DependencyService.Get returns the same instance each time.
                    download.OnFileDownloaded += OnFileDownloaded;
                    download.DownloadImageSource(cimg2.PRD_IMG, App.pAppName, ImageSource.FromUri(new Uri(cimg2.PRD_IMG)));
                }
                else if (result != PermissionStatus.Unknown)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Permission Denied");
                }
            }
            catch (Exception ex)
            {
                // Failures such as an invalid image URI or an out-of-range selection end up here
                // as a short alert.
                DependencyService.Get<IMessage>().ShortAlert(ex.Message);
            }
        }
        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            DependencyService.Get<IDownload>().OnFileDownloaded -= OnFileDownloaded;
            if (e.FileSaved)
            {
                if (cShare)
                {
                    var shareImage = DependencyService.Get<IShareImage>();
                    shareImage.ShareImage(e.ImagePath, "Prd. Name=" + this.prd_name + "(" + this.prd_code + ")");
                    DependencyService.Get<IMessage>().ShortAlert("File Shared Successfully");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("File Saved Successfully");
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("Error while saving the file");
            }
            // Reset whatever the outcome, so a later plain download is not treated as a share.
            cShare = false;
        }
        void Share_Tapped(System.Object sender, System.EventArgs e)
        {
            cShare = true;
            // On Android the image is downloaded first and the saved file path is shared from
            // OnFileDownloaded; elsewhere the URL is shared at once.
            if (Device.RuntimePlatform == "Android")
            {
                DownloadFile();
            }
            else
            {
                ShareImage();
            }

        }
        void ShareImage()
        {
            PrdImg cimg2 = img1.ElementAt(cview.SelectedIndex);
            var shareImage = DependencyService.Get<IShareImage>();

            shareImage.ShareImage(cimg2.PRD_IMG, "Prd. Name=" + this.prd_name + "(" + this.prd_code + ")");
        }
        void PinchAndPanContainer_Swipe(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            int cSIndex = cview.SelectedIndex;
            // Left moves back and right moves forward, clamped at the ends: from index 2 a left
            // swipe gives 1, at index 0 it stays 0, and at the last card a right swipe stays put.
            if (e.Direction == SwipeDirection.Left && cSIndex > 0)
                cSIndex = cSIndex - 1;
            if (e.Direction == SwipeDirection.Right && cSIndex < cview.ItemsCount - 1)
                cSIndex = cSIndex + 1;
            cview.SelectedIndex = cSIndex;
        }
        void Home_Clicked(System.Object sender, System.EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            // Replacing MainPage discards the whole navigation stack rather than popping back to
            // it.
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }

    }

}

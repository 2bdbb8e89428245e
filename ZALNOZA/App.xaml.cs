/*
 * Shared app-wide settings live in static fields: the server base URL, screen sizes, device and
 * push ids, font names and colours. Construction loads the XAML, records the device id and then
 * shows MainPage. ChkConnection reports network availability. ConvertText formats values as rupee
 * currency or fixed decimals, and rewrites day-month-year dates.
 */
using System;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.PushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    public partial class App : Xamarin.Forms.Application
    {
        public const string pUrl = "http://203.0.113.10/app/";


        public static int screenHeight;
        public static int screenWidth;
        public static double ScreenWidth;
        public static double ScreenHeight;
        public static string pDeviceId = "";
        public static string pTitle = "ZALNOZA";
        public static string pAppName = "ZALNOZA";

       
        public static string pRegid = "";
        public static string pApnsid = "";
        public static int pAndroid_Version = 5;
        public static int piOS_Version = 4;
        public static int pId = 0;

        public static string cNormalFont = "Poppins-Regular.ttf#Poppins";
        public static string cNormalFontFile = "Poppins-Regular.ttf";
        public static string cBoldFont = "Poppins-SemiBold.ttf#Poppins SemiBold";
        public static int PIC_CROP = 2;


        public static string pNewArrColor = "#a9ceeb";



        public static string pKey = "";


        public App()
        {
            this.InitializeComponent();
            // The id is stored before MainPage is built, so code run while constructing that page
            // can already read it.
            pDeviceId = CrossDeviceInfo.Current.Id;
            MainPage = new MainPage();
        }
        public static bool ChkConnection()
        {
            // Platforms without connectivity support are treated as online, so callers go ahead
            // with network work.
            if (CrossConnectivity.IsSupported)
                return CrossConnectivity.Current.IsConnected;
            else
                return true;
        }
        protected override void OnStart()
        {
            CrossPushNotification.Current.OnNotificationReceived += (s, p) => {
            };
        }
        protected override void OnSleep() { }
        protected override void OnResume() { }

        public static string ConvertText(string type, Object text, string parameter)
        {
            string cResult = "";
            if (type == "N")
            {
                // A new culture object is built on every call, so blanking NegativeSign below
                // affects only this call.
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-IN");
                cultureInfo.NumberFormat.CurrencySymbol = "₹";

                if (parameter.ToString() == "Amt")
                {
                    cResult = string.Format(cultureInfo, "{0:c}", text);
                }
                else if (parameter.ToString() == "DbCr")
                {
                    double d = Double.Parse(text.ToString());
                    // With the minus sign blanked, the Cr or Db suffix carries the sign instead; a
                    // value above zero gets Cr, while zero and negatives get Db.
                    cultureInfo.NumberFormat.NegativeSign = "";
                    cResult = string.Format(cultureInfo, "{0:c}", text);
                    if (d > 0)
                    {
                        cResult = cResult + " Cr";
                    }
                    else
                    {
                        cResult = cResult + " Db";
                    }

                }
                else
                {
                    // Any other parameter gives two decimals with no currency symbol, so 12.5
                    // becomes "12.50".
                    cResult = string.Format(cultureInfo, "{0:f2}", text);
                }
            }
            else if (type == "D")
            {
                // Input must be day-month-year joined by hyphens; text that does not split into
                // three parts is returned unchanged.
                string[] str = text.ToString().Split('-');
                if (str.Length == 3)
                {
                    DateTime d1 = new DateTime(short.Parse(str[2]), short.Parse(str[1]), short.Parse(str[0]));
                    if (parameter == "Dt")
                        cResult = d1.ToString("dd/MM/yy");
                    else
                        cResult = d1.ToString("dd MMM yyyy");
                }
                else
                {
                    cResult = text.ToString();
                }
            }
            // A type other than N or D returns an empty string.
            return cResult;
        }
    }
}

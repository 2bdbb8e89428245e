/*
 * Runs a device registration page against a remote server. The user fills in the step 1 fields,
 * which OnStep2 checks before showing step 2, and OnRegister then sends the entered fields as a
 * query string and hands the JSON reply to ChkStatus. ChkStatus reads the numeric code in the
 * first element's "result" entry and switches between the registration panels, an OTP panel, a
 * message panel and the Dashboard page. The OTP panel's buttons and the approval and delete
 * actions call further endpoints keyed by App.pDeviceId through the one shared HttpClient, and
 * each reply is parsed as a list of string-keyed dictionaries of which only the first is read.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Text.RegularExpressions;

namespace ZALNOZA
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Register
    {
        /// <summary>
        /// One client instance serves every request on this page: the guest, full registration, OTP
        /// check, resend, approval check and delete calls.
        /// </summary>
        HttpClient _client = new HttpClient();

        /// <summary>
        /// Opens on the first registration step with the company name field focused.
        /// </summary>
        public Register()
        {
            InitializeComponent();
            Title = "Register";
            title1.Text = "title1";
            compname.Focus();
        }

        /// <summary>
        /// Lays the page out straight from a server reply the caller already holds, using the same
        /// code switch as a fresh registration; ChkStatus is not wrapped in a try here, so a reply
        /// without a parsable "result" entry throws out of the constructor.
        /// </summary>
        public Register(byte result, List<Dictionary<string,object>> rDetails)
        {
            InitializeComponent();
            ChkStatus(rDetails);
        }

        /// <summary>
        /// Percent-encodes a field for the query string, turning null into an empty value; for
        /// example "Shah &amp; Sons" becomes "Shah%20%26%20Sons", so the ampersand cannot start a
        /// new parameter.
        /// </summary>
        static string Enc(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Registers the device as a guest through the same endpoint as OnRegister, sending fixed
        /// placeholder values and blank optional fields, so the reply goes through the same
        /// ChkStatus switch.
        /// </summary>
        async void OnSkip(object sender, EventArgs e)
        {
            string urlparam = "unid=" + App.pDeviceId;
            urlparam += "&mobno=9999999999";
            urlparam += "&regid=" + App.pRegid;
            urlparam += "&apnsid=";
            urlparam += "&username=Guest User";
            urlparam += "&email=";
            urlparam += "&compname=Guest";
            urlparam += "&area=";
            urlparam += "&city=";
            urlparam += "&state=";
            urlparam += "&ref=";
            urlparam += "&saletax=";
            urlparam += "&cst=";
            urlparam += "&pin=";
            urlparam += "&transport=";
            urlparam += "&remarks=";
            urlparam += "&par_add1=";
            urlparam += "&par_add2=";
            urlparam += "&par_add3=";
            urlparam += "&otp=";
            urlparam += "&gstin=";
            urlparam += "&app_otp=1";
            try
            {
                // The spinner is stopped only on success here; the catch path shows the alert
                // without touching it.
                string myResult = await _client.GetStringAsync("http://203.0.113.10/JM//RegisterApp.aspx?" + urlparam);
                activityIndicator.IsRunning = false;
                List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(myResult);
                // ChkStatus runs inside the try, so a reply that is missing expected keys or fails
                // to parse ends in the same retry alert as a network failure.
                ChkStatus(response);
            }
            catch
            {
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
        }

        /// <summary>
        /// Checks the step 1 fields in a fixed order; each check runs only while dataerr is still
        /// false, so at most one alert appears per tap and the first failing field is the one
        /// reported.
        /// </summary>
        void OnStep2(object sender, EventArgs e)
        {
            bool dataerr = false;
            // A mobile number is refused when blank, when its first character is "0" or "+", or
            // when it has 9 characters or fewer; for example "987654321" fails on length, while
            // "9876543210" passes.
            if (string.IsNullOrWhiteSpace(mobno.Text))
            {
                DisplayAlert(App.pTitle, "Please enter Mobile No.", "Ok");
                dataerr = true;
            }
            else if (mobno.Text.Substring(0, 1) == "0" || mobno.Text.Substring(0, 1) == "+" || mobno.Text.Length <= 9)
            {
                DisplayAlert(App.pTitle, "Please enter a valid 10 digit Mobile No. It should not start with 0 or + ", "Ok");
                dataerr = true;
            }

            if (!dataerr)
            {
                if (string.IsNullOrEmpty(username.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter Username", "Ok");
                    dataerr = true;
                }
            }
            if (!dataerr)
            {
                // Email is optional: an empty field skips the check, and only a non-empty value
                // must match the pattern.
                if (!string.IsNullOrEmpty(email.Text))
                {
                    var email1 = email.Text;
                    try
                    {
                        // The 250 ms timeout bounds the pattern match, and a timeout is treated
                        // the same as a non-matching address.
                        dataerr = !Regex.IsMatch(email1,
                            @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                            RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        dataerr = true;
                    }

                    if (dataerr)
                    {
                        DisplayAlert(App.pTitle, "Please enter a valid Email", "Ok");
                        dataerr = true;
                    }
                }
            }
            if (!dataerr)
            {
                // A company name must be non-blank and at least 5 characters long, so "Shah" is
                // refused and "Shahs" passes; both failures show the same message.
                if (string.IsNullOrWhiteSpace(compname.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter a valid Company Name.", "Ok");
                    dataerr = true;
                }
                else if (compname.Text.Length < 5)
                {
                    DisplayAlert(App.pTitle, "Please enter a valid Company Name.", "Ok");
                    dataerr = true;
                }
            }
            if (!dataerr)
            {
                if (string.IsNullOrWhiteSpace(city.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter valid City.", "Ok");
                    dataerr = true;
                }
            }
            if (!dataerr)
            {
                if (string.IsNullOrWhiteSpace(state.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter valid State.", "Ok");
                    dataerr = true;
                }
            }
            if (!dataerr)
            {
                if (string.IsNullOrWhiteSpace(area.Text))
                {
                    DisplayAlert(App.pTitle, "Please enter valid Area.", "Ok");
                    dataerr = true;
                }
            }
            // Only when every check has passed does the page swap the step 1 panel for step 2.
            if (!dataerr)
            {
                step1.IsVisible = false;
                step2.IsVisible = true;
                title1.Text = "Register- Step2";
            }
        }

        private void BtnRegister_Clicked(object sender, EventArgs e)
        {
            // The spinner is started before the call, and OnRegister is async void, so this
            // handler returns while the request is still running.
            activityIndicator.IsEnabled = true;
            activityIndicator.IsRunning = true;
            OnRegister();
        }

        /// <summary>
        /// Builds the full registration query from the entered fields, escaping each through Enc,
        /// sends it, and passes the JSON reply to ChkStatus, which decides the next panel.
        /// </summary>
        async void OnRegister()
        {
            string urlparam = "unid=" + App.pDeviceId;
            urlparam += "&mobno=" + Enc(mobno.Text);
            urlparam += "&regid=" + App.pRegid;
            urlparam += "&apnsid=" + App.pApnsid;
            urlparam += "&username=" + Enc(username.Text);
            urlparam += "&email=" + Enc(email.Text);
            urlparam += "&compname=" + Enc(compname.Text);
            urlparam += "&area=" + Enc(area.Text);
            urlparam += "&city=" + Enc(city.Text);
            urlparam += "&state=" + Enc(state.Text);
            urlparam += "&ref=" + Enc(reference.Text);
            urlparam += "&saletax=";
            urlparam += "&cst=";
            urlparam += "&pin=" + Enc(pin.Text);
            urlparam += "&transport=" + Enc(transport.Text);
            urlparam += "&remarks=" + Enc(remarks.Text);
            urlparam += "&par_add1=" + Enc(par_add1.Text);
            urlparam += "&par_add2=" + Enc(par_add2.Text);
            urlparam += "&par_add3=" + Enc(par_add3.Text);
            urlparam += "&gstin=" + Enc(gstin.Text);
            urlparam += "&app_otp=1";
            try
            {
                string myResult = await _client.GetStringAsync("http://203.0.113.10/JM//RegisterApp.aspx?" + urlparam);
                activityIndicator.IsRunning = false;
                List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(myResult);
                ChkStatus(response);
            }
            catch
            {
                // The spinner is stopped on the failure path too, so it does not keep running
                // behind the retry alert.
                activityIndicator.IsRunning = false;
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
        }

        /// <summary>
        /// Maps the server's numeric reply code to a page state. The code comes from the first
        /// element's "result" entry and must parse as a byte from 0 to 255; a missing entry or any
        /// other value throws to the caller.
        /// </summary>
        void ChkStatus(List<Dictionary<string, object>> result)
        {
            byte resCode = byte.Parse(result[0]["result"].ToString());

            // The stored username falls back to "Guest" when the field is blank, which is also the
            // case for the guest path and for a page built from an earlier reply.
            string un = "Guest";
            if (!string.IsNullOrWhiteSpace(username.Text))
                un = username.Text;

            switch (resCode)
            {
                // Codes 0 and 2 show the server's message together with the button that checks for
                // approval.
                case 0:
                case 2:
                    Title = App.pTitle;
                    title1.Text = App.pTitle;
                    register.IsVisible = false;
                    otpChk.IsVisible = false;
                    message.IsVisible = true;
                    lblmsg.Text = result[0]["message"].ToString();
                    chkappr.IsVisible = true;
                    break;
                // Codes 1 and 3 both store the username in the application properties under the
                // app name plus "_username" and replace the main page with the Dashboard.
                case 1:
                    Xamarin.Forms.Application.Current.Properties[App.pAppName + "_username"] = un;
                    Xamarin.Forms.Application.Current.MainPage = new Dashboard();
                    break;
                case 10:
                    // Code 10 opens the OTP panel. "otpexpiry" is parsed as a short, so it must be
                    // a whole number between -32768 and 32767 seconds.
                    OtpOption(result[0]["otptext"].ToString(), short.Parse(result[0]["otpexpiry"].ToString()));
                    break;
                case 3:
                    Xamarin.Forms.Application.Current.Properties[App.pAppName + "_username"] = un;
                    Xamarin.Forms.Application.Current.MainPage = new Dashboard();
                    break;
                // Code 250 resets the page to step 1, showing the skip button only when the
                // reply's "autologin" entry is exactly "1".
                case 250:
                    Title = App.pTitle;
                    title1.Text = App.pTitle;
                    register.IsVisible = true;
                    title1.Text = "Register - Step1";
                    step1.IsVisible = true;
                    step2.IsVisible = false;
                    if (result[0]["autologin"].ToString() == "1")
                    {
                        btnskip.IsVisible = true;
                    }
                    else
                    {
                        btnskip.IsVisible = false;
                    }
                    compname.IsVisible = true;
                    otpChk.IsVisible = false;
                    message.IsVisible = false;
                    break;
                // Any other code shows the server's message but leaves the approval button's
                // visibility as it was.
                default:
                    Title = App.pTitle;
                    title1.Text = App.pTitle;
                    register.IsVisible = false;
                    otpChk.IsVisible = false;
                    message.IsVisible = true;
                    lblmsg.Text = result[0]["message"].ToString();
                    break;
            }
        }

        /// <summary>
        /// Switches the page to the OTP panel and starts a countdown that keeps the resend button
        /// disabled for otpSeconds seconds.
        /// </summary>
        void OtpOption(string otptext, int otpSeconds)
        {
            Title = "OTP";
            title1.Text = "OTP";
            otp.Text = "";
            register.IsVisible = false;
            otpChk.IsVisible = true;
            message.IsVisible = false;
            otp.Focus();
            // The server text may carry a literal backslash followed by n, which is turned into a
            // real line break before it is shown.
            if (otptext.Contains("\\n"))
                otptext = otptext.Replace("\\n", Environment.NewLine);
            otphead.Text = otptext;
            resend.Text = "Resend OTP";
            resend.IsEnabled = false;
            resend.TextColor = Xamarin.Forms.Color.White;
            int TotalSec = otpSeconds;
            // Each one-second tick posts a decrement of TotalSec to the main thread, and a later
            // tick reads the new value. With otpSeconds of 90, the first tick shows "Resend
            // OTP(01:29)".
            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                // do something every 1 seconds

                if (TotalSec == 0)
                {
                    // When the count reaches 0, resend is enabled, and returning false stops the
                    // timer so no further ticks run.
                    resend.Text = "Resend OTP";
                    resend.IsEnabled = true;
                    return false;
                }
                resend.IsEnabled = false;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    resend.TextColor = Xamarin.Forms.Color.White;
                    TotalSec--;
                    var time = TimeSpan.FromSeconds(TotalSec);
                    // Only the Minutes and Seconds parts of the TimeSpan are shown, so a countdown
                    // of 3600 seconds or more drops its hours from the label.
                    resend.Text = String.Format("Resend OTP({0:00}:{1:00})", time.Minutes, time.Seconds);
                }
                );
                return true; // runs again, or false to stop
            });
        }

        /// <summary>
        /// Sends the entered OTP for this device. The tapped button is disabled while the request
        /// runs and enabled again afterwards, whether the call succeeded or failed.
        /// </summary>
        private async void ChkOTP_Clicked(object sender, EventArgs e)
        {
            (sender as Xamarin.Forms.Button).IsEnabled = false;

            try
            {
                string myResult = await _client.GetStringAsync("http://203.0.113.10/JM//ChkAppOtp.aspx?unid=" + App.pDeviceId + "&otp=" + otp.Text);
                List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(myResult);
                byte resCode = byte.Parse(response[0]["result"].ToString());
                // Code 1 means the OTP was accepted, and the page moves to the message panel where
                // approval can be checked.
                if (resCode == 1)
                {
                    register.IsVisible = false;
                    otpChk.IsVisible = false;
                    message.IsVisible = true;
                    Title = App.pTitle;
                    title1.Text = App.pTitle;
                    lblmsg.Text = response[0]["message"].ToString();
                    chkappr.IsVisible = true;
                }
                else if (resCode == 2 || resCode == 0)
                {
                    // Code 2 means the OTP expired and code 0 means it was wrong; both keep the
                    // OTP panel open and return focus to the field after the alert.
                    if (resCode == 2)
                    {
                        await DisplayAlert(App.pTitle, "OTP Expired.Please click on Resend for New OTP.", "Ok");
                    }
                    else
                    {
                        await DisplayAlert(App.pTitle, "Invalid OTP.", "Ok");
                    }
                    register.IsVisible = false;
                    otpChk.IsVisible = true;
                    message.IsVisible = false;
                    otp.Focus();
                }
                else
                {
                    // Any other code keeps the OTP panel without an alert.
                    register.IsVisible = false;
                    otpChk.IsVisible = true;
                    message.IsVisible = false;
                }
            }
            catch
            {
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
            (sender as Xamarin.Forms.Button).IsEnabled = true;
        }

        /// <summary>
        /// Asks the server to send a fresh OTP. After a successful resend the tapped button stays
        /// disabled; after any other code it is enabled again.
        /// </summary>
        private async void Resend_Clicked(object sender, EventArgs e)
        {
            (sender as Xamarin.Forms.Button).IsEnabled = false;
            // resCode starts at 0, so a request that fails before the reply is parsed still ends
            // with the button enabled again.
            byte resCode = 0;
            try
            {
                string myResult = await _client.GetStringAsync("http://203.0.113.10/JM//ResendOtp.aspx?unid=" + App.pDeviceId);
                List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(myResult);
                resCode = byte.Parse(response[0]["result"].ToString());
                if (resCode == 1)
                {
                    await DisplayAlert(App.pTitle, "OTP Sent.", "Ok");
                    // A successful resend restarts the OTP panel with the new text and expiry,
                    // which begins a new countdown.
                    OtpOption(response[0]["otptext"].ToString(), short.Parse(response[0]["otpexpiry"].ToString()));
                }
                else if (resCode == 2)
                {
                    register.IsVisible = false;
                    otpChk.IsVisible = true;
                    otp.Focus();
                    message.IsVisible = false;
                }
                else
                {
                    register.IsVisible = false;
                    otpChk.IsVisible = false;
                    message.IsVisible = true;
                }
            }
            catch
            {
                await DisplayAlert(App.pTitle, "Please try again later", "Ok");
            }
            (sender as Xamarin.Forms.Button).IsEnabled = resCode != 1;
        }

        /// <summary>
        /// Asks the server whether this device's registration is approved. Code 1 stores the
        /// returned name and opens the Dashboard; any other code shows the server's message.
        /// </summary>
        async private void Chkappr_Clicked(object sender, EventArgs e)
        {
            if (App.ChkConnection())
            {
                try
                {
                    var referenceData = await _client.GetStringAsync("http://203.0.113.10/JM//ChkUid.aspx?unid=" + App.pDeviceId);
                    List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(referenceData);
                    byte resCode = byte.Parse(response[0]["result"].ToString());
                    if (resCode == 1)
                    {
                        // Unlike ChkStatus, this stores the name from the server's reply rather
                        // than the text typed into the username field.
                        Xamarin.Forms.Application.Current.Properties[App.pAppName + "_username"] = response[0]["name"];
                        Xamarin.Forms.Application.Current.MainPage = new Dashboard();
                    }
                    else
                    {
                        lblmsg.Text = response[0]["message"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    lblmsg.Text = ex.Message;
                    // After a failed request the main page is replaced by a connection page that
                    // is given this page; the offline branch below builds that page without one.
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new NetConnection(this));
                }
            }
            else
            {
                // When there is no connection, the page swap is posted to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new NetConnection());
                });
            }
        }

        /// <summary>
        /// Asks the server to delete this device's registration, then returns the page to step 1
        /// with the skip button hidden; failures follow the same connection-page handling as the
        /// approval check.
        /// </summary>
        async private void OnDeleteRegister(object sender, EventArgs e)
        {
            if (App.ChkConnection())
            {
                try
                {
                    var referenceData = await _client.GetStringAsync("http://203.0.113.10/JM//DeleteRegister.aspx?unid=" + App.pDeviceId);
                    List<Dictionary<string, object>> response = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(referenceData);
                    byte resCode = byte.Parse(response[0]["result"].ToString());
                    // Only code 1 resets the panels; any other code leaves the page as it is and
                    // shows the server's message.
                    if (resCode == 1)
                    {
                        Title = App.pTitle;
                        title1.Text = App.pTitle;
                        register.IsVisible = true;
                        title1.Text = "Register - Step1";
                        step1.IsVisible = true;
                        step2.IsVisible = false;
                        btnskip.IsVisible = false;
                        otpChk.IsVisible = false;
                        message.IsVisible = false;
                    }
                    else
                    {
                        lblmsg.Text = response[0]["message"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    lblmsg.Text = ex.Message;
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new NetConnection(this));
                }
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new NetConnection());
                });
            }
        }
    }

}

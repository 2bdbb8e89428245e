/*
 * Shows one dispatch voucher's line items and header details, and lets the user rebook a line into
 * the cart or email the voucher as a PDF. The constructor starts GetDispatch, which fetches the
 * rows, binds them to the list and fills the header labels from the first row. The rows are also
 * kept in _dispatch so GenHtmlPDF can build the PDF and email from them later, using the sender
 * and SMTP settings from that first row. Two overlay panels (send and rebook) sit over the page,
 * and both back paths close them before the page itself is popped. GetCart refreshes the cart
 * badge when the page appears and after each rebook.
 */
using ZALNOZA.CustomControl;
using ZALNOZA.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DispatchDetail : ContentPage
    {
        /// <summary>
        /// Re-entry guard for navigation. While a push or pop is still awaited, further taps return
        /// at once, so repeated taps cannot stack pages.
        /// </summary>
        bool isTap = false;
        /// <summary>
        /// Holds the RKEY of the first dispatch row, set by GetDispatch.
        /// </summary>
        private string cRKey = "";

        /// <summary>
        /// Voucher key from the constructor, sent to the server as the vchkey query parameter.
        /// </summary>
        string cVchKey;
        /// <summary>
        /// Created fresh by SendMail for each send and then used by GenHtmlPDF, so SendMail must
        /// assign it before GenHtmlPDF runs.
        /// </summary>
        HtmlPDF htmlpdf;
        /// <summary>
        /// Rows from the last successful load. It is null until GetDispatch finishes; GenHtmlPDF
        /// reads it for both the header and the table.
        /// </summary>
        List<DispDet> _dispatch;

        /// <summary>
        /// Only builds the XAML. No item template is set and no data is loaded.
        /// </summary>
        public DispatchDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GetDispatch is async void, so the constructor returns while the request is still
        /// running; the popup and spinner stay up until GetDispatch hides them.
        /// </summary>
        public DispatchDetail(string rVchKey,string rCaption)
        {
            InitializeComponent();
            lstDisp.ItemTemplate = new DataTemplate(LoadDataTemplate);
            Title = rCaption;
            title1.Text = rCaption;
            cVchKey = rVchKey;

            popup.IsVisible = true;
            activityIndicator.IsRunning = true;
            GetDispatch();
        }

        /// <summary>
        /// Runs every time the page becomes visible, including on return from the modal Cart page,
        /// so the badge shows the current count.
        /// </summary>
        protected override void OnAppearing()
        {
            GetCart();
            base.OnAppearing();
        }

        /// <summary>
        /// Asks getCart.aspx for this device's cart count and reads CNT from the first returned
        /// object. The badge is hidden first, so any failure leaves it hidden. For example, "3"
        /// shows a badge of 3 and "0" hides it. A count outside the Int16 range throws and lands in
        /// the catch.
        /// </summary>
        private async void GetCart()
        {
            try
            {
                fcart.IsVisible = false;
                HttpClient _client;
                _client = new HttpClient();
                string urlAuthorized = "unid=" + App.pDeviceId;
                List<Dictionary<string, object>> _customer = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await _client.GetStringAsync(new Uri(App.pUrl + "getCart.aspx?" + urlAuthorized)));

                Int16 vCartItems = Int16.Parse(_customer[0]["CNT"].ToString());
                if (vCartItems != 0)
                {
                    cart.Text = vCartItems.ToString();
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
        /// <summary>
        /// Builds the query unid, then option=detail, then vchkey; a key "V12" gives
        /// "unid=&lt;device&gt;&amp;option=detail&amp;vchkey=V12". The endpoint name is used
        /// exactly as written.
        /// </summary>
        private async void GetDispatch()
        {
            try
            {
                HttpClient _HttpClient;
                _HttpClient = new HttpClient();
                string urlAuthorized = "unid=" + App.pDeviceId;
                urlAuthorized = urlAuthorized + "&option=detail";
                urlAuthorized = urlAuthorized + "&vchkey=" + cVchKey;

                // This local shadows the field, so the next line copies it into the field that
                // GenHtmlPDF reads.
                List<DispDet> _dispatch = JsonConvert.DeserializeObject<List<DispDet>>(await _HttpClient.GetStringAsync(new Uri(App.pUrl + "getDisptachDet.aspx?" + urlAuthorized)));
                this._dispatch = _dispatch;
                lstDisp.ItemsSource = _dispatch;

                // An empty list leaves every header label untouched. Only the first row supplies
                // header values, because all rows belong to the same voucher.
                if (_dispatch.Count() > 0)
                {
                    var disp = _dispatch.ElementAt(0);
                    this.cRKey = disp.RKEY;
                    billdate.Text = "Dispatch Date : " + disp.BILLDATE;

                    // Each optional header label is filled and shown only when its value has
                    // non-blank text. This code never hides a label again.
                    if (!string.IsNullOrWhiteSpace(disp.OF1))
                    {
                        of1.Text = disp.OF1;
                        of1.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF2))
                    {
                        of2.Text = disp.OF2;
                        of2.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF3))
                    {
                        of3.Text = disp.OF3;
                        of3.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF4))
                    {
                        of4.Text = disp.OF4;
                        of4.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF5))
                    {
                        of5.Text = disp.OF5;
                        of5.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF6))
                    {
                        of6.Text = disp.OF6;
                        of6.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF7))
                    {
                        of7.Text = disp.OF7;
                        of7.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF8))
                    {
                        of8.Text = disp.OF8;
                        of8.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF9))
                    {
                        of9.Text = disp.OF9;
                        of9.IsVisible = true;
                    }

                    if (!string.IsNullOrWhiteSpace(disp.OF10))
                    {
                        of10.Text = disp.OF10;
                        of10.IsVisible = true;
                    }

                    // Narration follows the same rule as the OF fields: shown only when non-blank.
                    if (!string.IsNullOrWhiteSpace(disp.NARRATION))
                    {
                        narration.Text = disp.NARRATION;
                        narration.IsVisible = true;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            // Placed after the catch, so the loading overlay is cleared whether the request
            // succeeded or threw.
            popup.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Pushes the cart modally without animation. isTap is cleared only after the push
        /// completes.
        /// </summary>
        private async void Cart_Clicked(object sender, EventArgs e)
        {
            if (isTap) return;
            isTap = true;
            await Navigation.PushModalAsync(new NavigationPage(new Cart()), false);
            isTap = false;
        }

        /// <summary>
        /// The send panel closes first, then the rebook panel. The page is popped only when neither
        /// is open. This follows the same order as OnBackButtonPressed so the on-screen and
        /// hardware back behave alike.
        /// </summary>
        private async void Back_Tapped(object sender, EventArgs e)
        {
            if (senddet.IsVisible)
            {
                senddet.IsVisible = false;
                return;
            }
            
            if(rebookdet.IsVisible)
            {
                rebookdet.IsVisible = false;
                return;
            }

            if (isTap) return;
            isTap = true;
            await Navigation.PopAsync();
            isTap = false;
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so only the open panel closes and the
        /// page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (senddet.IsVisible)
            {
                senddet.IsVisible = false;
                return true;
            }

            if (rebookdet.IsVisible)
            {
                rebookdet.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }



        /// <summary>
        /// Fetches the user's record from getUser.aspx and puts its EMAIL into a locked email
        /// field, then clears the remarks. The panel opens after the catch, so it appears even if
        /// the lookup fails; the email field then keeps its earlier text and state.
        /// </summary>
        private async void SendDetails(object sender, System.EventArgs e)
        {

            try
            {
                HttpClient _client;
                _client = new HttpClient();
                string _url = "unid=" + App.pDeviceId;
                List<Dictionary<string, object>> _customer = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await _client.GetStringAsync(new Uri(App.pUrl + "/getUser.aspx?" + _url)));
                emailid.Text = _customer[0]["EMAIL"].ToString();
                emailid.IsEnabled = false;
                txtRemarks.Text = "";
                txtRemarks.Focus();

            }
            catch (Exception ex)
            {
            }
            senddet.IsVisible = true;
        }

        /// <summary>
        /// Unlocks the email field that SendDetails filled and locked, so a different recipient can
        /// be typed.
        /// </summary>
        private void OnEdit(object sender, System.EventArgs e)
        {
            emailid.IsEnabled = true;
            emailid.Focus();
        }

        /// <summary>
        /// The tapped button carries its DispDet row as CommandParameter. chkProduct.aspx returns a
        /// status for that product code: 1 opens the rebook panel with the row's values, 2 means it
        /// is already in the cart, 3 means failure, and any other value points to the subscription.
        /// A parse or network error shows the failure message.
        /// </summary>
        private async void OnOpenRebook(object sender, System.EventArgs e)
        {
            if (App.ChkConnection())
            {
                try
                {
                    Button button = (Button)sender;
                    DispDet cartdet = button.CommandParameter as DispDet;

                    HttpClient _client;
                    _client = new HttpClient();
                    string _url = "unid=" + App.pDeviceId + "&prd_code=" + cartdet.PRD_CODE;

                    List<Dictionary<string, object>> _msg = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await _client.GetStringAsync(new Uri(App.pUrl + "/chkProduct.aspx?" + _url)));
                    Byte retflag = Byte.Parse(_msg[0]["status"].ToString());

                    if (retflag == 1)
                    {
                        // All rebook fields are cleared before being filled, so no value from an
                        // earlier row can remain.
                        rebookdet.IsVisible = true;
                        qty.Text = "";
                        rt.Text = "";
                        amt.Text = "";
                        rate.Text = "";
                        remarks.Text = "";
                        moq.Text = "";
                        rkey.Text = "";

                        // rkey keeps the row key that OnRebook sends to the server, and moq keeps
                        // the minimum quantity it checks against.
                        rkey.Text = cartdet.RKEY;
                        moq.Text = cartdet.MOQ.ToString();
                        // In format "0.00;;#" the empty middle section makes negatives use the
                        // first pattern, and "#" turns zero into an empty string. Unit "PCS" at
                        // rate 12.5 reads "PCS @ ₹ 12.50/-", while rate 0 reads "PCS @ ₹ /-".
                        rt.Text = cartdet.PRD_UNIT + " @ ₹ " + cartdet.RATE.ToString("0.00;;#") + "/-";
                        rate.Text = cartdet.RATE.ToString();
                        amt.Text = "= ₹ 0.00";
                        // The "#" format prefills the previous quantity, but a zero quantity
                        // becomes empty text.
                        qty.Text = cartdet.QUANTITY.ToString("#");
                        qty.Focus();
                    }
                    else if (retflag == 2)
                    {
                        qty.Text = "";
                        DependencyService.Get<IMessage>().ShortAlert("Item already exists in the cart. Kindly go to your cart and modify the quantity instead");
                    }
                    else if (retflag == 3)
                    {
                        qty.Text = "";
                        DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                    }
                    else
                    {
                        qty.Text = "";
                        DependencyService.Get<IMessage>().ShortAlert("Please check your subscription status.");
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Booking Failed. Please try again.");
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("No Net Connection.");
            }
        }

        /// <summary>
        /// Checks run in order: blank quantity, quantity below MOQ, then quantity not a multiple of
        /// MOQ; only input that passes all three is sent. With MOQ 6, entering 4 is below the
        /// minimum, 10 leaves remainder 4, and 12 is sent. Text that will not parse counts as 0, so
        /// it fails the minimum check only when MOQ is positive.
        /// </summary>
        private async void OnRebook(object sender, System.EventArgs e)
        {
            // The overlay goes up before validation. The final lines clear it on every path,
            // including validation failures.
            popup.IsVisible = true;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
           
            if (string.IsNullOrWhiteSpace(qty.Text))
            {
                await DisplayAlert(App.pTitle, "Please enter Quantity.", "Ok");
                qty.Focus();
                ((Button)sender).IsEnabled = true;
            }
            else
            {
                Int32 chkbookQty = 0;
                Int32.TryParse(qty.Text, out chkbookQty);

                Int32 moqQty = 0;
                Int32.TryParse(moq.Text, out moqQty);

                if (chkbookQty < moqQty)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Minimum order quantity for this product is " + moq.Text + ". Please add more quantity");
                    qty.Focus();
                    ((Button)sender).IsEnabled = true;
                }
                else if (moqQty != 0 && (chkbookQty % moqQty != 0))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Enter Quantity in multiple of " + moq.Text);
                    qty.Focus();
                    ((Button)sender).IsEnabled = true;
                }
                else
                {
                    try
                    {
                        HttpClient _HttpClient;
                        _HttpClient = new HttpClient();
                        string urlAuthorized = "unid=" + App.pDeviceId;
                        urlAuthorized = urlAuthorized + "&rkey=" + rkey.Text;
                        urlAuthorized = urlAuthorized + "&qty=" + qty.Text;
                        // Remarks are URI-escaped, with null sent as an empty string.
                        urlAuthorized = urlAuthorized + "&remarks=" + Uri.EscapeDataString(remarks.Text ?? "");

                        List<Dictionary<string, object>> _msg = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await _HttpClient.GetStringAsync(new Uri(App.pUrl + "/Rebook.aspx?" + urlAuthorized)));
                        // Result codes: 0 invalid user, 1 rebooked, 2 already in cart, 3 failed.
                        // Any other value shows nothing.
                        Byte retflag = Byte.Parse(_msg[0]["result"].ToString());
                        switch (retflag)
                        {
                            case 0:
                                DependencyService.Get<IMessage>().ShortAlert("Invalid User. Please check your subscription!");
                                break;

                            case 1:
                                DependencyService.Get<IMessage>().LongAlert("Order rebooked Successfully!");
                                break;
                            case 2:
                                DependencyService.Get<IMessage>().LongAlert("Item already exists in the cart. Kindly go to your cart and modify the quantity instead.");
                                break;
                            case 3:
                                DependencyService.Get<IMessage>().LongAlert("Booking Failed. Please try again.");
                                break;
                            default:
                                break;
                        }
                        // The badge is refreshed after every server answer, because a successful
                        // rebook changes the cart count.
                        GetCart();

                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IMessage>().LongAlert("Booking Failed. Please try again.");
                    }
                    // The rebook panel closes only after a server attempt. Validation failures
                    // keep it open so the quantity can be corrected.
                    popup.IsVisible = false;
                    rebookdet.IsVisible = false;
                }
             
            }
            popup.IsVisible = false;
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
        }


        /// <summary>
        /// The button stays disabled while the send runs, so a second tap cannot start another PDF
        /// and mail. A blank address shows a prompt and leaves the send panel open.
        /// </summary>
        private async void SendMail(object sender, System.EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            if (string.IsNullOrWhiteSpace(emailid.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("Enter Email Id.");
            }
            else
            {
                try
                {
                    // The PDF file name and title both come from the caption shown in title1.
                    string fname = "Disp No-" + title1.Text.ToString() + ".pdf";

                    htmlpdf = new HtmlPDF(fname);
                    htmlpdf.cTitle = App.pTitle + " Order No-" + title1.Text.ToString();

                    // Storage write permission is requested only when not yet granted. An Unknown
                    // result after the request shows no message and sends nothing.
                    var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                    if (status != PermissionStatus.Granted)
                        status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                    if (status == PermissionStatus.Granted)
                    {
                        await GenHtmlPDF();
                    }
                    else if (status != PermissionStatus.Unknown)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Permission Denied");
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert(App.pTitle, ex.Message, "OK");
                }
                // After any attempt, failed or not, the send panel closes; errors have already
                // been shown by the catch or by GenHtmlPDF.
                senddet.IsVisible = false;
            }
            ((Button)sender).IsEnabled = true;

        }

        /// <summary>
        /// Does nothing when HtmlToPDFService.IsAvailable is false. Otherwise it builds an HTML
        /// page from _dispatch: a header table from the first row, one table row per line item, a
        /// totals row, then the typed remarks. htmlpdf turns this into a PDF, which is emailed over
        /// SMTP using the first row's settings and then deleted.
        /// </summary>
        private async System.Threading.Tasks.Task GenHtmlPDF()
        {
            if (HtmlToPDFService.IsAvailable)
            {
                try
                {
                    if (_dispatch.Count() != 0)
                    {
                        var header = _dispatch.ElementAt(0);

                        string returnval = "";
                        // Party name, voucher number and date come from the first row, like the
                        // on-screen header.
                        returnval = returnval + "<div style='width:100%;text-align:center;'>" + "<b>Dispatch Details</b><hr></div>";

                        returnval = returnval + "<table style='width:100%;'>";
                        returnval = returnval + "<tr><td><b>M/s " + header.PAR_NAME + "</b></td><td><b>Vch No. :  " + header.VCHNO + "</b></td></tr>";
                        returnval = returnval + "<tr><td></td><td><b>Dispatch Date. :  " + header.BILLDATE + "</b></td></tr>";

                        // Each OF field and the narration add a header row only when non-blank,
                        // matching the labels GetDispatch shows.
                        if (!string.IsNullOrWhiteSpace(header.OF1))
                        {
                            returnval = returnval + "<tr><td>" + header.OF1 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF2))
                        {
                            returnval = returnval + "<tr><td>" + header.OF2 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF3))
                        {
                            returnval = returnval + "<tr><td>" + header.OF3 + "</td><td></td>";
                        }
                        if (!string.IsNullOrWhiteSpace(header.OF4))
                        {
                            returnval = returnval + "<tr><td>" + header.OF4 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF5))
                        {
                            returnval = returnval + "<tr><td>" + header.OF5 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF6))
                        {
                            returnval = returnval + "<tr><td>" + header.OF6 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF7))
                        {
                            returnval = returnval + "<tr><td>" + header.OF7 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF8))
                        {
                            returnval = returnval + "<tr><td>" + header.OF8 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF9))
                        {
                            returnval = returnval + "<tr><td>" + header.OF9 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.OF10))
                        {
                            returnval = returnval + "<tr><td>" + header.OF10 + "</td><td></td>";
                        }

                        if (!string.IsNullOrWhiteSpace(header.NARRATION))
                        {
                            returnval = returnval + "<tr><td>" + header.NARRATION + "</td><td></td>";
                        }

                        returnval = returnval + "</table>";

                        // The id rowtbl ties this table to the #rowtbl rules in mycss, which style
                        // the borders, the blue header and the striped rows.
                        returnval = returnval + "<div style='width:100%;' id='rowtbl'><table style='width:98%;'>";
                        returnval = returnval + "<thead><tr><th>Sr#</th><th>Product Name</th><th style='text-align:right;'>Quantity</th><th style='text-align:right;'>Rate</th><th style='text-align:right;'>Amount</th></tr></thead><tbody>";
                        string rowsHtml = "";

                        string mycss = "";
                        mycss += "body {font-family: Arial, Helvetica, sans-serif; font-size:12px;border-collapse: collapse;width: 100%;} ";
                        mycss += "#rowtbl table {font-family: arial, sans-serif; border-collapse: collapse;width: 98%;} ";
                        mycss += "#rowtbl th { border: 1px solid #dddddd;text-align: left; padding: 8px;background-color: #03A9F5;color:White;} ";
                        mycss += "#rowtbl td{ border: 1px solid #dddddd;text-align: left; padding: 8px;} ";
                        mycss += "#rowtbl tr:nth-child(even) {background-color: #f5f2f2;} ";

                        // The five tblcol widths add up to 96% of the table width: 6, 50, 10, 10
                        // and 20.
                        mycss += "#rowtbl .tblcol1{width: 6%;word-wrap: break-word;} ";
                        mycss += "#rowtbl .tblcol2{width: 50%;word-wrap: break-word;} ";
                        mycss += "#rowtbl .tblcol3{width: 10%;word-wrap: break-word;text-align: right;} ";
                        mycss += "#rowtbl .tblcol4{width: 10%;word-wrap: break-word;text-align: right;} ";
                        mycss += "#rowtbl .tblcol5{width: 20%;word-wrap: break-word;text-align: right;} ";

                        // One row per item. The product cell adds a Remarks line only when REMARKS
                        // is non-blank, and quantity is followed by its unit.
                        foreach (var cartdet in _dispatch)
                        {
                            rowsHtml = rowsHtml + "<tr>";
                            rowsHtml = rowsHtml + "<td class='tblcol1'>" + cartdet.SER_NO + "</td>";
                            rowsHtml = rowsHtml + "<td class='tblcol2'>" + cartdet.PRD_NAME + "<br/>Code : " + cartdet.PRD_CODE + (!string.IsNullOrWhiteSpace(cartdet.REMARKS) ? "<br/>Remarks : " + cartdet.REMARKS : "") + "</td>";
                            rowsHtml = rowsHtml + "<td class='tblcol3'>" + App.ConvertText("N", cartdet.QUANTITY, "Num0") + " " + cartdet.PRD_UNIT + "</td>";
                            rowsHtml = rowsHtml + "<td class='tblcol4'>" + App.ConvertText("N", cartdet.RATE, "") + "</td>";
                            rowsHtml = rowsHtml + "<td class='tblcol5'>" + App.ConvertText("N", cartdet.AMOUNT, "") + "</td>";
                            rowsHtml = rowsHtml + "</tr>";
                        }

                        rowsHtml = rowsHtml + "<tr>";

                        rowsHtml = rowsHtml + "<td class='tblcol1'></td>";
                        // The totals row counts rows and sums QUANTITY and AMOUNT, leaving the
                        // rate cell empty. Rows of 6 and 12 at amounts 60 and 150 give "Total Item
                        // : 2", 18 and 210.
                        rowsHtml = rowsHtml + "<td class='tblcol2' style='color:Red'>" + "Total Item : " + _dispatch.Count() + "</td>";
                        rowsHtml = rowsHtml + "<td class='tblcol3' style='color:Red'>" + App.ConvertText("N", _dispatch.Sum(c => c.QUANTITY), "Num0") + "</td>";
                        rowsHtml = rowsHtml + "<td class='tblcol4' style='color:Red'></td>";
                        rowsHtml = rowsHtml + "<td class='tblcol5' style='color:Red'>" + App.ConvertText("N", _dispatch.Sum(c => c.AMOUNT), "Amt") + "</td>";

                        rowsHtml = rowsHtml + "</tr>";

                        returnval = returnval + rowsHtml + "</tbody></table></div><br/>";

                        // The remarks typed in the send panel go after the table as-is.
                        if (!string.IsNullOrWhiteSpace(txtRemarks.Text))
                        {
                            returnval = returnval + txtRemarks.Text;
                        }


                        // The CSS and body are wrapped into one complete HTML document before
                        // conversion.
                        returnval = "<!DOCTYPE html><html><style>" + mycss + "</style><body>" + returnval + "</body></html>";

                        string[] mystr;

                        // WritePDF returns two parts joined by the separator. A first part of "0"
                        // means failure, with the second part as the message; otherwise the second
                        // part is the PDF path, used for the attachment and deletion.
                        mystr = (await htmlpdf.WritePDF(returnval)).Split(new[] { "`!~" }, StringSplitOptions.None);

                        if (mystr[0] == "0")
                        {
                            await DisplayAlert(App.pTitle, mystr[1], "OK");
                        }
                        else
                        {
                            MailMessage mail = new MailMessage();
                            SmtpClient SmtpClient = new SmtpClient(header.SMTPSER);
                            // The sender address, display name, subject, body, CC list, server,
                            // port, SSL flag and password all come from the first dispatch row.
                            mail.From = new MailAddress(header.CEMAIL, header.EMAILDISPNAME);

                            // The typed recipient is added when present, and the sender's own
                            // address is always added as a second recipient.
                            if (!string.IsNullOrWhiteSpace(emailid.Text))
                            {
                                mail.To.Add(emailid.Text);
                            }
                            mail.To.Add(header.CEMAIL);
                            mail.Subject = header.SUBJECT;
                            // Literal backslash-n sequences in the stored body become real line
                            // breaks.
                            mail.Body = header.EMAILBODY.Replace("\\n", Environment.NewLine);

                            string[] CCId = (header.CC ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); //The String could contain multiple CC ids, a single cc or none.

                            foreach (string CCEmail in CCId)
                            {
                                mail.CC.Add(new MailAddress(CCEmail)); //CC Email ID
                            }
                            mail.Attachments.Add(new Attachment(mystr[1]));
                            SmtpClient.Port = header.SMTPPORT;
                            SmtpClient.Host = header.SMTPSER;
                            // SSL is on only when SMTPSSL equals 1.
                            SmtpClient.EnableSsl = header.SMTPSSL == 1 ? true : false;

                            SmtpClient.UseDefaultCredentials = false;

                            SmtpClient.Credentials = new System.Net.NetworkCredential(header.CEMAIL, header.EPASSWD);
                            // Send is synchronous and blocks until the server answers. An
                            // exception skips the file deletion and the success toast, and goes to
                            // the catch.
                            SmtpClient.Send(mail);

                            // The PDF is deleted after a successful send so generated files do not
                            // pile up in storage.
                            if (File.Exists(mystr[1]))
                            {
                                File.Delete(mystr[1]);
                            }

                            DependencyService.Get<IMessage>().ShortAlert("Mail Sent");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in building, converting or mailing is shown to the user with its
                    // exception message.
                    await DisplayAlert(App.pTitle, ex.Message, "OK");
                }
            }
        }
    }
}

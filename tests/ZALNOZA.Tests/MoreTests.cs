/*
 * Drives an app session onto the More tab and works through each page it opens: the profile form
 * and picture, the About and Terms texts, custom orders, contact, sharing and feedback. Each test
 * can seed server state through an optional arrange callback, then taps and types through the
 * session. It compares screen text, toasts or alerts with expected strings and reads the
 * server-side customer record back to confirm what was stored. The helpers open a session already
 * on More, write a real image file, walk the gallery picker, and check then dismiss an alert.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALNOZA.Server;

namespace ZALNOZA.Tests
{
    // Issue 9: the More tab and the pages it opens.
    public class MoreTests
    {
        /// <summary>
        /// Hands arrange through so a test can seed server state before the app starts, then
        /// switches to More so every test begins from that tab's menu.
        /// </summary>
        static AppSession OnMore(Action<ServerState> arrange = null)
        {
            var app = new AppSession(arrange: arrange);
            app.Screen.Tab("More");
            return app;
        }

        // A real image file for the gallery: the server's placeholder picture.
        static string Picture(AppSession app)
        {
            // The bytes are copied from the first entry of the server's image map, so the file is
            // a genuine image the upload can accept, and it sits under the session's Home folder
            // where the gallery answer can name it.
            string path = Path.Combine(app.Home, "photo.png");
            File.WriteAllBytes(path, app.State.Images.Values.First());
            return path;
        }

        /// <summary>
        /// Taps the picture control, chooses Gallery, then answers with a file path; a null path
        /// answers "cancel", which tests use to reach the could-not-load branch.
        /// </summary>
        static void Pick(AppSession app, string edit, string path)
        {
            app.Tap(edit);
            app.Screen.Answer("Gallery");
            app.Screen.Answer(path ?? "cancel");
        }

        /// <summary>
        /// Answers Ok only after the text matches, so the next step starts with no dialog open.
        /// </summary>
        static void Alerted(AppSession app, string message)
        {
            app.Shows(message);
            app.Screen.Answer("Ok");
        }

        [Fact]
        public void MoreShowsPictureVersionMenuAndMyCartOpensTheCart()
        {
            // Seeds one cart line through the catalogue tests' helper so the cart icon on More
            // shows a count of 1.
            using var app = OnMore(s => CatalogueTests.InCart(s, 1, "P1101", 12));
            app.Shows("[img noimg.png]", "Version : 5", "About Us", "Custom Orders", "Contact", "Share this App", "Feedback", "Terms & Condition", "[img cart.png] 1");
            // The cart opened from More lists the seeded product's name and code.
            app.Tap("My Cart");
            app.Shows("Non-Stick Frying Pan 24 cm", "P1101");
        }

        [Fact]
        public void ManageProfileLoadsAndSavesTheProfile()
        {
            using var app = OnMore();
            app.Tap("Manage Profile");
            // Quoted strings are entry contents, so this confirms the form is filled from the
            // stored profile before any edit.
            app.Shows("\"9876543210\"", "\"ravi@mehtatraders.example\"", "\"Mehta Traders\"", "\"Shop 4, Sai Complex\"", "\"Andheri East\"", "\"400069\"", "\"27AAAPM1234C1Z5\"", "\"VRL Logistics\"");
            app.Type("Company", "Mehta & Sons Traders");
            app.Type("Email", "accounts@mehta.example");
            app.Type("Address 3", "Near Station");
            app.Tap("Save Profile");
            app.Toasted("Details Saved successfully.");
            // Reads the stored record back: the three edited fields changed, and the untouched
            // mobile number kept the value it was loaded with.
            var me = app.Customer;
            Assert.Equal(("Mehta & Sons Traders", "accounts@mehta.example", "Near Station", "9876543210"),
                (me["COMPNAME"], me["EMAIL"], me["PAR_ADD3"], me["MOBNO"]));
        }

        [Fact]
        public void ManageProfileChecksMobileEmailAndCompany()
        {
            using var app = OnMore();
            app.Tap("Manage Profile");
            // Each failed save must raise an alert with the given text; the typed value stays in
            // the field for the calls after it.
            void Save(string field, string value, string message)
            {
                app.Type(field, value);
                app.Tap("Save Profile");
                Alerted(app, message);
            }
            Save("Mobile", "", "Please enter Mobile No.");
            Save("Mobile", "0987654321", "It should not start with 0 or +");
            Save("Mobile", "+919876543", "It should not start with 0 or +");
            // Nine digits fails with the same message as a leading 0 or +, so the length rule
            // shares that text.
            Save("Mobile", "987654321", "It should not start with 0 or +");
            // A valid but different number is left in place so later failures come only from the
            // email and company checks; the final asserts show it was never saved.
            app.Type("Mobile", "9876543219");
            Save("Email", "ravi@mehta", "Please enter a valid Email");
            // Clearing the email lets that check pass, so an empty email is accepted while a
            // malformed one is not.
            app.Type("Email", "");
            // Both four letters and a lone space fail the company check.
            Save("Company", "Meht", "Please enter a valid Company Name.");
            Save("Company", " ", "Please enter a valid Company Name.");
            // No attempt got through: the stored mobile and company are unchanged and no saved
            // toast was ever reported.
            Assert.Equal(("9876543210", "Mehta Traders"), (app.Customer["MOBNO"], app.Customer["COMPNAME"]));
            Assert.DoesNotContain(app.Screen.Reports, r => r.Contains("Details Saved"));
        }

        [Fact]
        public void ProfilePictureFromTheGalleryIsUploadedAndShownOnMore()
        {
            using var app = OnMore();
            app.Tap("Manage Profile");
            app.Tap("Edit");
            // Choosing Camera when none is available only toasts and leaves the page open.
            app.Screen.Answer("Camera");
            app.Toasted("No camera available.");
            Pick(app, "Edit", null);
            app.Toasted("Cannot Load Image");
            string path = Picture(app);
            Pick(app, "Edit", path);
            app.Toasted("Image Loaded Sucessfully");
            // Under the state lock the customer's id is switched to 9 so the upload fails and the
            // not-saved toast appears; the id is set back to 1 before the retry.
            lock (app.State)
                app.Customer.Id = 9;
            app.Tap("Save Image");
            app.Toasted("Image not saved");
            lock (app.State)
                app.Customer.Id = 1;
            Pick(app, "Edit", path);
            app.Tap("Save Image");
            // The stored path is built from the customer id, 1 here, and the server's image map
            // holds the exact bytes of the picked file.
            Assert.Equal("/images/profile/1.jpg", app.Customer.Picture);
            Assert.Equal(File.ReadAllBytes(path), app.State.Images["/images/profile/1.jpg"]);
            app.Shows("Edit");
            app.Screen.Back();
            // Back on More, the header image now points at the uploaded picture on the server
            // instead of the placeholder.
            app.Shows("[img http://203.0.113.10/images/profile/1.jpg] |");
        }

        [Fact]
        public void AboutUsAndTermsShowTheServersSubjectAndText()
        {
            // Only the subjects are overridden; the body lines checked below come from the
            // server's default text.
            using var app = OnMore(s =>
            {
                s.About["SUBJECT"] = "Who we are";
                s.Terms["SUBJECT"] = "Trade terms";
            });
            app.Tap("About Us");
            app.Shows("Who we are", "supplies kitchenware", "since 1998.");
            app.Screen.Back();
            app.Tap("Terms & Condition");
            app.Shows("Trade terms", "1. Rates are ex-warehouse", "4. Payment within 30 days");
        }

        [Fact]
        public void CustomOrderWithPictureIsSavedUploadedAndShownUnderAccount()
        {
            using var app = OnMore();
            app.Tap("Custom Orders");
            // Before an image is picked, the picture control is labelled "[img none]".
            Pick(app, "[img none]", Picture(app));
            app.Toasted("Image Loaded Sucessfully");
            app.Type("Product Name", "Brass Diya Set");
            app.Type("Quantity", "25");
            app.Type("Remarks", "Antique finish");
            app.Tap("Save Order");
            app.Toasted("Ordr saved Sucessfully");
            var order = app.Customer.CustomOrders.Last();
            // The image path embeds the order's Vch value, so name, quantity, remarks and picture
            // path must all match what the server stored.
            Assert.Equal(("Brass Diya Set", 25, "Antique finish", "/images/custom/" + order.Vch + ".jpg"), (order.Name, order.Qty, order.Remarks, order.Image));
            app.Screen.Back();
            app.Screen.Tab("Account");
            app.Tap("Custom Order Booking");
            // The invariant culture keeps the day, short month and year in English whatever the
            // machine's locale; the other ORDER DATE row comes from an order already in the
            // server's data.
            string today = DateTime.Today.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
            app.Shows("| Custom Order Booking |", "ORDER DATE : " + today, "NO. OF ITEMS : 25", "ORDER DATE : 25 Nov 2026");
            // Tapping the new order's date row opens its detail page.
            app.Tap(today);
            app.Shows("Order No.: " + order.Vch, "Brass Diya Set", "Quantity: 25", "Pending", "images/custom/" + order.Vch + ".jpg");
            Assert.DoesNotContain("Code :", app.Text);
        }

        [Fact]
        public void CustomOrderChecksNameAndQuantityAndSavesWithoutPicture()
        {
            using var app = OnMore();
            app.Tap("Custom Orders");
            int before = app.Customer.CustomOrders.Count;
            app.Tap("Save Order");
            Alerted(app, "Please enter Product Name.");
            app.Type("Product Name", "Steel Tiffin 3 tier");
            app.Tap("Save Order");
            Alerted(app, "Please enter Quantity.");
            // Neither validation failure adds an order.
            Assert.Equal(before, app.Customer.CustomOrders.Count);
            app.Type("Quantity", "40");
            // With the server out of reach the save only toasts and adds nothing.
            app.Offline(true);
            app.Tap("Save Order");
            app.Toasted("Details not saved");
            Assert.Equal(before, app.Customer.CustomOrders.Count);
            app.Offline(false);
            app.Tap("Save Order");
            app.Toasted("Thanks you for your Order. We shall get back to you soon.");
            var order = app.Customer.CustomOrders.Last();
            // An order saved without a picture stores an empty image path.
            Assert.Equal((before + 1, "Steel Tiffin 3 tier", 40, ""), (app.Customer.CustomOrders.Count, order.Name, order.Qty, order.Image));
        }

        [Fact]
        public void ContactShowsTheCompanyCallsAndOpensTheWeb()
        {
            using var app = OnMore();
            app.Tap("Contact");
            app.Shows("ZALNOZA Housewares Pvt. Ltd.", "12, Crawford Market Road", "022 4000 1234", "9820012345", "info@zalnoza.example",
                "facebook.com/zalnoza", "instagram.com/zalnoza");
            // The dialer and browser actions surface as toast reports: the number gains an
            // international prefix and the site gains https.
            app.Tap("Call Now");
            app.Toasted("PhoneDialer: dial +919820012345");
            app.Tap("www.zalnoza.example");
            app.Toasted("Browser: open https://www.zalnoza.example");
        }

        [Fact]
        public void ShareThisAppSharesTheServersMessage()
        {
            // The message holds a literal backslash and n; the app must turn it into a real line
            // break, as the expected text below is built.
            using var app = OnMore(s => s.ShareMessage = "Order from ZALNOZA\\nhttps://zalnoza.example/app");
            app.Tap("Share this App");
            string message = "Order from ZALNOZA" + Environment.NewLine + "https://zalnoza.example/app";
            // The share report carries the title twice and then the message twice.
            app.Toasted("Share: Share ZALNOZA Share ZALNOZA " + message + " " + message);
            app.Toasted("Shared Successfully");
        }

        [Fact]
        public void FeedbackChecksSendsAndCloses()
        {
            using var app = OnMore();
            app.Tap("Feedback");
            app.Tap("<Send>");
            app.Toasted("Please enter some title / Description");
            // The cancel image closes feedback and returns to More, whose menu includes Manage
            // Profile.
            app.Tap("cancel.png");
            app.Shows("Manage Profile");
            app.Tap("Feedback");
            app.Type("Remarks", "Please add more steel items");
            app.Tap("<Send>");
            app.Toasted("Thanks for your feedback.");
            // Single requires exactly one feedback entry for customer 1, and it holds the typed
            // remarks.
            Assert.Equal("Please add more steel items", app.State.Feedback.Single(f => f.CustomerId == 1).Remarks);
            app.Shows("Manage Profile");
            // Find returns -1 once the send button is gone, which shows the page closed after a
            // successful send.
            Assert.Equal(-1, app.Screen.Find("<Send>"));
        }
    }
}

/*
 * Drives the Account tab in a full app session against a local seller server, checking the
 * booking, dispatch, outstanding and ledger pages and the popups a dispatch opens. Each test
 * starts from OnAccount. It builds a session, lets an optional arrange step change the server data
 * before the app starts, and switches to the Account tab. The helpers then find controls by their
 * visible text, or by the "[N] " numbers the screen renders before usable items. The counts and
 * amounts asserted come from the demo customer's seeded data, so changing that data changes these
 * expectations.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using ZALNOZA.Server;

namespace ZALNOZA.Tests
{
    // Issue 8: the Account tab and the pages it opens, on the demo customer's seller-entered data.
    public class AccountTests
    {
        static AppSession OnAccount(Action<ServerState> arrange = null)
        {
            // The arrange step runs on the server state before the app starts, so the first screen
            // already sees the changed data.
            var app = new AppSession(arrange: arrange);
            app.Screen.Tab("Account");
            return app;
        }

        // The first numbered thing below the line holding the label (the field under a caption).
        static int Below(AppSession app, string label)
        {
            // Example: for the lines "Quantity" and "[12] Entry: \"24\"", the caption's line is
            // found first and the match on the following line yields 12.
            var lines = app.Text.Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains(label));
            Assert.True(at >= 0, $"'{label}' is not on the screen:\n{app.Text}");
            // Only lines after the label are searched, so a number on the label's own line is
            // skipped. With no numbered line below, First throws instead of returning a default.
            var m = lines.Skip(at + 1).Select(l => Regex.Match(l, @"\[(\d+)\] ")).First(x => x.Success);
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>
        /// The Account menu must be on screen, because Dispatch is tapped there before the bill is
        /// chosen by its voucher text.
        /// </summary>
        static void OpenDispatch(AppSession app, string vchNo)
        {
            app.Tap("Dispatch");
            app.Tap("Vch no.: " + vchNo);
        }

        // A line's "Rebook Order" button is the first number after its row's.
        static void OpenRebook(AppSession app, string product) => app.Screen.Tap(app.Number(product) + 1);

        [Fact]
        public void BookingShowsDatesAndTheLinesOfADateWithTheirDetails()
        {
            using var app = OnAccount();
            app.Shows("Booking", "Custom Order Booking", "Dispatch", "Outstanding", "Ledger");
            app.Tap("Booking");
            app.Shows("ORDER DATE : 02 Dec 2026", "NO. OF ITEMS : 7", "TOTAL AMOUNT : ₹5,150.00", "ORDER DATE : 18 Nov 2026", "TOTAL AMOUNT : ₹9,360.00");
            // Walks from dates to a date's lines to one line's detail, and back out again by the
            // cancel image and the Back key.
            app.Tap("18 Nov 2026");
            app.Shows("| 18 Nov 2026 |", "Order No.: 1001", "[img http://203.0.113.10/images/products/P1101_t.png]", "Non-Stick Frying Pan 24 cm",
                "Code : P1101", "Quantity: 12", "Dispatched {color #008000}", "Comment: Sent with DS-101", "Cooker Gasket Set");
            app.Tap("Non-Stick Frying Pan 24 cm");
            // The detail amount is quantity times rate: 12 × 690.00 = 8280.00. Remarks is shown
            // even when it is empty.
            app.Shows("Order No.: 1001", "Product Name: Non-Stick Frying Pan 24 cm", "Product Code: P1101", "Quantity: 12 Pcs", "Rate: ₹ 690.00",
                "Amount.: ₹ 8280.00", "Remarks: ", "Status: Dispatched", "Comment: Sent with DS-101");
            app.Tap("img cancel.png");
            app.Tap("Cooker Gasket Set");
            app.Shows("Product Name: Cooker Gasket Set", "Remarks: Mixed sizes");
            // A line without a comment leaves the Comment row out entirely rather than showing it
            // empty.
            Assert.DoesNotContain("Comment:", app.Text);
            // Two Back presses go from a date's lines to the date list, which proves the cancel
            // image had already closed the detail popup.
            app.Screen.Back();
            app.Shows("Non-Stick Frying Pan 24 cm", "Dispatched {color #008000}");
            app.Screen.Back();
            app.Shows("ORDER DATE : 02 Dec 2026");
            app.Tap("02 Dec 2026");
            app.Shows("Pending {color #F58121}", "Cancelled {color #FF0000}", "Comment: Colour not available");
        }

        [Fact]
        public void ConfirmedCartShowsUnderTodaysDate()
        {
            // The seeded cart line of 2 × P2102 gives the 2,398.00 total, which is 1,199.00 each.
            using var app = OnAccount(s => CatalogueTests.InCart(s, 1, "P2102", 2));
            // The invariant culture keeps the month abbreviation in English on any machine,
            // matching the date heading the app renders.
            string today = DateTime.Today.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
            app.Tap("img cart.png");
            app.Tap("Checkout");
            app.Screen.Answer("Yes");
            // Back leaves the emptied cart page and returns to the Account menu.
            app.Screen.Back();
            app.Tap("Booking");
            app.Shows("ORDER DATE : " + today, "NO. OF ITEMS : 2", "TOTAL AMOUNT : ₹2,398.00");
            app.Tap(today);
            app.Shows("Wooden Table Lamp", "Code : P2102", "Quantity: 2", "Pending {color #F58121}");
        }

        [Fact]
        public void DispatchListsBillsAndShowsADispatchWithItsHeaderAndLines()
        {
            using var app = OnAccount();
            app.Tap("Dispatch");
            // Each bill row puts the date, voucher number, account name and amount on one line.
            app.Shows("Bill Dt.: 21-11-2026 Vch no.: DS-101 A/c Name: Mehta Traders Amount : ₹7,720.00", "Vch no.: DS-102", "Vch no.: DS-103");
            app.Tap("Vch no.: DS-101");
            app.Shows("| DS-101 |", "Dispatch Date : 21-11-2026", "Transport : VRL Logistics", "LR No. : 558120", "Cases : 4", "Against order 1001",
                "Sr. No.: 1", "Pressure Cooker 3 Litre", "CODE : P1001", "QTY : 2 Pcs", "Amount : ₹2,500.00", "Sr. No.: 3", "Non-Stick Frying Pan 24 cm", "<Rebook Order>");
            app.Screen.Back();
            app.Tap("Vch no.: DS-102");
            app.Shows("| DS-102 |", "Dispatch Date : 28-11-2026", "Steel Container Set of 3", "Wall Clock Round 12 inch");
            // Only the header, the text before the Send Details button, is checked, since this
            // bill has no transport details or order reference.
            var header = app.Text.Split("Send Details")[0];
            Assert.DoesNotContain("Transport", header);
            Assert.DoesNotContain("Against", header);
        }

        [Fact]
        public void RebookPutsTheDispatchedLineIntoTheCart()
        {
            using var app = OnAccount();
            OpenDispatch(app, "DS-101");
            OpenRebook(app, "Cooker Gasket Set");
            // The popup opens prefilled with the dispatched quantity: 24 × 45.00 = 1080.00.
            app.Shows("Rebook Order", "Entry: \"24\"", "Pcs @ ₹ 45.00/-", "= ₹ 1080.00");
            app.Screen.Type(Below(app, "Quantity"), "36");
            // Editing the entry recalculates at once: 36 × 45.00 = 1620.00.
            app.Shows("= ₹ 1620.00");
            app.Screen.Type(Below(app, "Remarks"), "Blue only");
            app.Tap("<Rebook>");
            app.Toasted("Order rebooked Successfully!");
            // After rebooking, the dispatch page stays on screen and the cart badge reads 1.
            app.Shows("[img cart.png] 1", "Send Details");
            var line = Assert.Single(app.Customer.Cart);
            // The server cart holds the edited quantity and remarks, not the dispatched 24.
            Assert.Equal(("P1003", 36, "Blue only"), (line.Code, line.Qty, line.Remarks));
        }

        [Fact]
        public void RebookChecksTheProductAndTheQuantity()
        {
            // P1001 is seeded into the cart, so the first rebook is refused before any popup
            // opens.
            using var app = OnAccount(s => CatalogueTests.InCart(s, 1, "P1001", 1));
            OpenDispatch(app, "DS-101");
            OpenRebook(app, "Pressure Cooker 3 Litre");
            app.Toasted("Item already exists in the cart. Kindly go to your cart and modify the quantity instead");
            Assert.DoesNotContain("<Rebook>", app.Text);
            OpenRebook(app, "Cooker Gasket Set");
            int qty = Below(app, "Quantity");
            // An empty quantity raises a blocking alert, which Ok dismisses.
            app.Screen.Type(qty, "");
            app.Tap("<Rebook>");
            app.Shows("Please enter Quantity.");
            app.Screen.Answer("Ok");
            // Typing 6 already toasts the multiple rule during editing. The minimum check comes
            // only when Rebook is tapped.
            app.Screen.Type(qty, "6");
            app.Toasted("Enter Quantity in Multiple of 12");
            app.Tap("<Rebook>");
            app.Toasted("Minimum order quantity for this product is 12. Please add more quantity");
            app.Screen.Type(qty, "18");
            app.Tap("<Rebook>");
            // 18 passes the minimum of 12 but is not a multiple of it. This toast spells
            // "multiple" in lower case, unlike the one shown while editing.
            app.Toasted("Enter Quantity in multiple of 12");
            app.Shows("<Rebook>");
            // None of the rejected attempts reached the server cart, which still holds only the
            // seeded line.
            Assert.Single(app.Customer.Cart);
            app.Screen.Back();
            Assert.DoesNotContain("<Rebook>", app.Text);
            // Removing the product from the server makes the rebook call fail with a toast.
            app.State.Products.RemoveAll(p => p.Code == "P1101");
            OpenRebook(app, "Non-Stick Frying Pan 24 cm");
            app.Toasted("Booking Failed. Please try again.");
            // A refused registration gets the subscription message, and no popup opens.
            app.Customer.Status = RegStatus.Refused;
            OpenRebook(app, "Cooker Gasket Set");
            app.Toasted("Please check your subscription status.");
            Assert.DoesNotContain("<Rebook>", app.Text);
        }

        [Fact]
        public void SendDetailsMailsTheDispatchAsPdf()
        {
            using var app = OnAccount();
            OpenDispatch(app, "DS-101");
            app.Tap("Send Details");
            app.Shows("Entry: \"ravi@mehtatraders.example\" (disabled)");
            app.Tap("Edit");
            // The address field stays disabled until Edit is tapped; Type finds the field by its
            // current text.
            app.Type("ravi@mehtatraders.example", "buyer@shop.example");
            app.Screen.Type(Below(app, "Remarks"), "Please check the cases");
            app.Tap("<Send>");
            app.Toasted("Mail Sent");
            Assert.DoesNotContain("<Send>", app.Text);
            var mail = Assert.Single(app.State.Mails);
            Assert.Equal("orders@zalnoza.example", mail.From);
            // The recipients are the typed address, the sender address and the configured Cc, in
            // that order. The Cc also appears as a header in the stored mail file.
            Assert.Equal(new[] { "buyer@shop.example", "orders@zalnoza.example", "accounts@zalnoza.example" }, mail.To);
            Assert.Equal("ZALNOZA Dispatch Details DS-101", mail.Subject);
            Assert.StartsWith(Path.Combine(app.Home, "mail"), mail.File);
            Assert.Contains("Cc: accounts@zalnoza.example", File.ReadAllText(mail.File));
            // Latin-1 maps each byte to exactly one character, so the PDF's text can be searched
            // as a plain string.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(Assert.Single(mail.Attachments)));
            Assert.StartsWith("%PDF-", pdf);
            foreach (var text in new[] { "Vch No. : DS-101", "Transport : VRL Logistics", "Pressure Cooker 3 Litre", "Cooker Gasket Set Code : P1003 Remarks : Mixed sizes",
                "Non-Stick Frying Pan 24 cm", "Total Item : 3", "Please check the cases" })
                Assert.Contains(text, pdf);
            // The PDF built for the mail is not left behind in the Documents folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(app.Home, "Documents")));
        }

        [Fact]
        public void SendDetailsGoesWithoutCcAndSaysWhenTheMailServerFails()
        {
            // An empty Cc setting leaves only the customer's address and the sender address as
            // recipients.
            using var app = OnAccount(s => s.Mail.Cc = "");
            OpenDispatch(app, "DS-101");
            app.Tap("Send Details");
            app.Tap("<Send>");
            app.Toasted("Mail Sent");
            Assert.Equal(new[] { "ravi@mehtatraders.example", "orders@zalnoza.example" }, Assert.Single(app.State.Mails).To);
            // Pointing the server's SMTP port at a freed port, where nothing listens, makes the
            // next send fail. The change is made under the lock on State.
            lock (app.State)
                app.State.SmtpPort = AppSession.FreePort();
            app.Screen.Back();
            app.Tap("Vch no.: DS-101");
            app.Tap("Send Details");
            app.Tap("<Send>");
            // A failed send shows an alert box and keeps the Send popup open. OK then closes the
            // popup, and no second mail is stored.
            app.Shows("+-- ZALNOZA --", "<Send>");
            app.Screen.Answer("OK");
            Assert.DoesNotContain("<Send>", app.Text);
            Assert.Single(app.State.Mails);
        }

        [Fact]
        public void AccountMenuAndLedgerSayWhenTheServerIsOutOfReach()
        {
            using var app = OnAccount();
            // From here on every request goes through a proxy on a closed port and fails.
            app.Offline(true);
            app.Tap("Ledger");
            app.Shows("| Please try again later");
            app.Screen.Answer("Ok");
            // The busy marker must be cleared once the failed load has been reported.
            Assert.DoesNotContain("(busy...)", app.Text);
            // Going back reloads the Account menu, which fails too and raises a second alert
            // before the menu shows.
            app.Screen.Back();
            app.Shows("| Please try again later");
            app.Screen.Answer("Ok");
            app.Shows("Accounts |", "Ledger");
        }

        [Fact]
        public void DispatchPopupsNeedAnAddressAndCloseByButtonOrBackKey()
        {
            using var app = OnAccount();
            OpenDispatch(app, "DS-102");
            app.Tap("Send Details");
            app.Tap("Edit");
            // With the address cleared, Send refuses with a toast and no mail reaches the server.
            app.Type("ravi@mehtatraders.example", "");
            app.Tap("<Send>");
            app.Toasted("Enter Email Id.");
            Assert.Empty(app.State.Mails);
            // The cancel image closes the Send popup and returns to the dispatch page.
            app.Tap("img cancel.png");
            app.Shows("Dispatch Date : 28-11-2026");
            OpenRebook(app, "Wall Clock Round 12 inch");
            app.Shows("Pcs @ ₹ 450.00/-");
            // The Back key closes only the rebook popup; a second Back leaves the dispatch page
            // for the bill list.
            app.Screen.Back();
            app.Shows("| DS-102 |", "Wall Clock Round 12 inch");
            app.Screen.Back();
            app.Shows("Vch no.: DS-101");
        }

        [Fact]
        public void OutstandingTotalsTheBillsAndOpensASalesBillsDispatch()
        {
            using var app = OnAccount();
            app.Tap("Outstanding");
            // The till-date balance equals the ledger's closing balance. A debit bill shows its
            // amount and remaining balance, and a receipt is marked Cr.
            app.Shows("Till Date Balance | ₹25,578.00 Db", "DATE : 21-11-2026", "VCH NO. : DS-102", "A/c NAME: Mehta Traders",
                "AMOUNT : ₹7,260.00 Db", "BALANCE : ₹3,260.00 Db", "AMOUNT : ₹1,500.00 Cr");
            // Tapping a sales bill's date opens that bill's dispatch page.
            app.Tap("DATE : 28-11-2026");
            app.Shows("| DS-102 |", "Dispatch Date : 28-11-2026", "Steel Container Set of 3");
            app.Screen.Back();
            // Each of the other vouchers listed has no dispatch behind it, so it answers with an
            // alert and Ok returns to the list.
            foreach (var vch in new[] { "OP-1", "ADV-7", "CN-7", "JV-3" })
            {
                app.Tap("VCH NO. : " + vch);
                app.Shows("Details not available");
                app.Screen.Answer("Ok");
                app.Shows("Till Date Balance");
            }
        }

        [Fact]
        public void LedgerShowsEntriesOpeningTotalsAndClosing()
        {
            using var app = OnAccount();
            app.Tap("Ledger");
            // Opening 12,000.00 plus debits 19,328.00 minus credits 5,750.00 gives the closing
            // 25,578.00 Db. Each row shows the voucher, date, debit and credit.
            app.Shows("01-04-2026 To 31-03-2027", "DS-101 |  21-11-2026 | 7720.00 | 0.00", "RC-61 |  01-12-2026 | 0.00 | 4000.00",
                "Opening | ₹12,000.00 Db", "Total Debit | ₹19,328.00", "Total Credit | ₹5,750.00", "Closing | ₹25,578.00 Db");
        }

        [Fact]
        public void EmptyAccountsShowTheirNotices()
        {
            using var app = OnAccount(s =>
            {
                var c = s.Customers[0];
                c.Bookings.Clear();
                c.CustomOrders.Clear();
                c.Dispatches.Clear();
                // Even with a nonzero opening balance and one credit entry, the ledger shows the
                // empty notice and no Closing line.
                c.OpeningBalance = -100;
                c.Ledger = new() { new LedgerEntry { VchNo = "RC-1", Date = DateTime.Today, Credit = 99.6m } };
            });
            app.Tap("Booking");
            app.Shows("No Booking Details available");
            app.Screen.Back();
            app.Tap("Custom Order Booking");
            app.Shows("| Custom Order Booking |", "No Booking Details available");
            app.Screen.Back();
            app.Tap("Dispatch");
            app.Shows("No Disptach Details available");
            app.Screen.Back();
            app.Tap("Ledger");
            app.Shows("No Ledger Details available");
            Assert.DoesNotContain("Closing", app.Text);
            app.Screen.Back();
            // The server list is cleared after the app has started, and the page still shows it
            // empty, so the page reads the server when it opens.
            app.Customer.Ledger.Clear();
            app.Tap("Ledger");
            app.Shows("No Ledger Details available");
            app.Screen.Back();
            app.Customer.Outstanding.Clear();
            app.Tap("Outstanding");
            app.Shows("No Outstanding Details available");
            Assert.DoesNotContain("Till Date Balance", app.Text);
            app.Screen.Back();
            // Switching tabs rebuilds the Account menu, which leaves out Outstanding once the
            // customer has no outstanding entries.
            app.Screen.Tab("Home");
            app.Screen.Tab("Account");
            app.Shows("Ledger");
            Assert.DoesNotContain("Outstanding", app.Text);
        }
    }
}

/*
 * Exercises the catalogue side of the app in full sessions. It covers category navigation and
 * filtering, product detail carousels, image download and share, booking into the cart, cart edits
 * and checkout, the Search and New tabs, and the refusals and server failures along the way. Tests
 * read the rendered screen text and find items by the "[N] " numbers and image names in it. They
 * check results in three places: on screen, in the Screen's list of toasts, shares and launches,
 * and directly in the server's cart and bookings. InCart seeds cart lines through the server
 * state, mostly from an arrange step before the app starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZALNOZA.Server;

namespace ZALNOZA.Tests
{
    // Issue 7: catalogue, product details, product images, cart, search tab, new arrivals tab.
    public class CatalogueTests
    {
        /// <summary>
        /// Adds a line straight to the server cart of the customer with the default session device
        /// id. The line is priced at the product's current rate and dated today, and the test
        /// supplies the bill number.
        /// </summary>
        internal static void InCart(ServerState s, int billNo, string code, int qty, string remarks = "") =>
            s.FindByDevice("demo-device").Cart.Add(new CartLine { BillNo = billNo, Code = code, Qty = qty, Rate = s.FindProduct(code).Rate, Remarks = remarks, Date = DateTime.Today });

        // Home > Kitchenware > Cookware > Pressure Cookers > the product.
        static void OpenProduct(AppSession app, string product)
        {
            app.Tap("mcatg/1.png");
            app.Tap("Cookware");
            app.Tap("Pressure Cookers");
            app.Tap(product);
        }

        /// <summary>
        /// Returns the first screen line containing the text, or an empty string when there is
        /// none, so an assertion on it fails instead of throwing.
        /// </summary>
        static string Line(AppSession app, string text) => app.Text.Split('\n').FirstOrDefault(l => l.Contains(text)) ?? "";

        // The number of the k-th usable thing rendered as "[N] text".
        static int Nth(AppSession app, string text, int k = 0) =>
            int.Parse(Regex.Matches(app.Text, @"\[(\d+)\] " + Regex.Escape(text))[k].Groups[1].Value);

        /// <summary>
        /// Reads the number after the cart image. It is an empty string when no number follows,
        /// which is how an empty cart shows.
        /// </summary>
        static string Badge(AppSession app) => Regex.Match(Line(app, "cart.png]"), @"cart\.png\] (\d+)").Groups[1].Value;

        /// <summary>
        /// Last throws when nothing has been reported yet.
        /// </summary>
        static string LastReport(AppSession app) => app.Screen.Reports.Last();

        static void Alerted(AppSession app, string message)
        {
            // Alerts render as a "| message" line. Ok dismisses the alert so that later taps reach
            // the page beneath it.
            app.Shows("| " + message);
            app.Screen.Answer("Ok");
        }

        [Fact]
        public void HomeLeadsThroughCategoriesAndFilteredListsToTheProductDetails()
        {
            using var app = new AppSession();
            Assert.Equal("", Badge(app));
            app.Tap("mcatg/1.png");
            // A category lists its subcategories with two-digit item counts, split under best
            // sellers and more categories.
            app.Shows("Kitchenware", "# Best Sellers", "Cookware | 02", "Storage | 01", "# More Categories", "Serveware | 01");
            app.Tap("Cookware");
            // The filter ignores case: "fry" keeps "Frying Pans" and hides the other
            // subcategories.
            app.Type("Search:", "fry");
            Assert.DoesNotContain("Pressure Cookers", app.Text);
            app.Shows("Frying Pans | 02");
            // Clearing the filter brings every subcategory back.
            app.Type("Search:", "");
            app.Tap("Pressure Cookers");
            app.Shows("Pressure Cooker 3 Litre", "Pressure Cooker 5 Litre", "Out of Stock", "Cooker Gasket Set", "Rate: ₹45.00");
            app.Type("Search:", "GASKET");
            Assert.DoesNotContain("Pressure Cooker 3 Litre", app.Text);
            app.Tap("Cooker Gasket Set");
            // The title bar line holds both the back image and the product name.
            Assert.Contains("| Cooker Gasket Set |", Line(app, "back.png"));
            // The detail card carousel opens on the product's position among the three in its
            // subcategory.
            app.Shows("‹ 3/3 ›", "CODE  P1003", "SUB CATEGORY  Pressure Cookers", "<Book Now>");
        }

        [Fact]
        public void ProductDetailsSwipeShowMoreDetailsAndBookIntoTheCart()
        {
            using var app = new AppSession();
            OpenProduct(app, "Pressure Cooker 3 Litre");
            // Two carousels both read "‹ 1/3 ›". The first match is the pictures, the second the
            // product cards.
            int pictures = Nth(app, "‹ 1/3 ›"), cards = Nth(app, "‹ 1/3 ›", 1);
            app.Screen.Swipe(true, pictures);
            app.Screen.Swipe(true, pictures);
            // Swiping the cards moves to the next product. Its picture carousel restarts at 1/2,
            // and being out of stock it shows No STOCK in place of Book Now.
            app.Screen.Swipe(true, cards);
            Assert.Contains("| Pressure Cooker 5 Litre |", Line(app, "back.png"));
            Assert.Contains("‹ 1/2 ›", Line(app, "P1002.png"));
            app.Shows("‹ 2/3 ›", "<No STOCK>");
            Assert.DoesNotContain("<Book Now>", app.Text);
            app.Screen.Swipe(false, cards);
            app.Tap("<More Details>");
            app.Shows("MASTER CARTON  8 Pcs", "INNER PACK  1 Pc", "MOQ  1", "Aluminium inner-lid cooker");
            // The video link is handed to the launcher instead of opening inside the app.
            app.Tap("youtube.com");
            Assert.Equal("Launcher: open https://www.youtube.com/watch?v=zalnoza3l", LastReport(app));
            app.Tap("cancel.png");
            app.Tap("<Book Now>");
            // The booking popup starts at zero quantity; entering 3 gives 3 × 1250.00 = 3750.00.
            app.Shows("Pcs @ ₹ 1250.00/-", "= ₹ 0.00");
            int qty = app.Number("Entry:");
            app.Screen.Type(qty, "3");
            app.Shows("= ₹ 3750.00");
            // The remarks entry is numbered right after the quantity entry.
            app.Screen.Type(qty + 1, "urgent");
            app.Tap("<Save>");
            Assert.Equal("Toast: Booking Done Successfully!", LastReport(app));
            Assert.Equal("1", Badge(app));
            var line = Assert.Single(app.Customer.Cart);
            // The cart line keeps the rate the server priced it at, along with the quantity and
            // remarks.
            Assert.Equal(("P1001", 3, 1250m, "urgent"), (line.Code, line.Qty, line.Rate, line.Remarks));
        }

        [Fact]
        public void ProductImagesOpenThePictureAndDownloadAndShareIt()
        {
            using var app = new AppSession();
            OpenProduct(app, "Pressure Cooker 3 Litre");
            app.Screen.Swipe(true, Nth(app, "‹ 1/3 ›"));
            app.Shows("‹ 2/3 ›", "P1001_1.png");
            app.Tap("P1001_1.png");
            app.Shows("share.png", "download.png", "‹ 1/1 ›", "products/P1001_1.png");
            // Only reports made after this point are compared.
            int before = app.Screen.Reports.Count;
            app.Tap("download.png");
            app.Tap("share.png");
            app.Tap("download.png");
            string file = Path.Combine(app.Home, "Downloads", "P1001_1.png");
            // Each download saves into the Downloads folder under Home. Share sends that saved
            // file along with the product name and code.
            Assert.Equal(new[] { "Toast: File Saved Successfully", "Share: image " + file + " Prd. Name=Pressure Cooker 3 Litre(P1001)", "Toast: File Shared Successfully", "Toast: File Saved Successfully" },
                app.Screen.Reports.Skip(before));
            // The saved file holds exactly the bytes the server serves for that image.
            Assert.Equal(app.State.Images["/images/products/P1001_1.png"], File.ReadAllBytes(file));

            // Once this picture is gone from the server, the reopened product has only two
            // pictures, and the second one is the next extra picture.
            lock (app.State)
                app.State.Images.Remove("/images/products/P1001_1.png");
            // Three back taps leave the picture viewer, the product details and the product list,
            // landing on the subcategories.
            for (int page = 0; page < 3; page++)
                app.Tap("back.png");
            app.Tap("Pressure Cookers");
            app.Tap("Pressure Cooker 3 Litre");
            app.Screen.Swipe(true, Nth(app, "‹ 1/2 ›"));
            app.Tap("P1001_2.png");
            app.Shows("‹ 1/1 ›", "products/P1001_2.png");
        }

        [Fact]
        public void CartEditsRemovesAndChecksOutTheLines()
        {
            using var app = new AppSession(arrange: s =>
            {
                InCart(s, 2001, "P1001", 2, "gift box");
                InCart(s, 2002, "P1003", 24);
            });
            Assert.Equal("2", Badge(app));
            app.Tap("cart.png");
            // The header counts lines, pieces and value: 2 + 24 = 26 pieces, and 2 × 1250.00 + 24
            // × 45.00 = 2500 + 1080 = 3580.00.
            app.Shows("2 | 26 | ₹ 3580.00", "Pressure Cooker 3 Litre", "Code: P1001", "Date: " + DateTime.Today.ToString("dd-MM-yyyy"),
                "2 Pcs = ₹2,500.00", "Remarks : gift box", "Cooker Gasket Set", "24 Pcs = ₹1,080.00");
            // Remarks are shown only for the line that has them.
            Assert.Single(Regex.Matches(app.Text, "Remarks :"));
            // The second Edit button belongs to the gasket line.
            app.Screen.Tap(Nth(app, "<Edit>", 1));
            app.Shows("\"24\"", "Pcs @ ₹ 45.00/-", "= ₹ 1080.00");
            int qty = app.Number("Entry:");
            app.Screen.Type(qty, "36");
            app.Shows("= ₹ 1620.00");
            app.Screen.Type(qty + 1, "blue");
            app.Tap("<Update>");
            Assert.Equal("Toast: Cart Details updated Successfully!", LastReport(app));
            // After the update there are 2 + 36 = 38 pieces, and 2500 + 1620 = 4120.00.
            app.Shows("2 | 38 | ₹ 4120.00", "36 Pcs = ₹1,620.00", "Remarks : blue");
            // Index 1 is the gasket line, following the order the lines were seeded in.
            Assert.Equal((36, "blue"), (app.Customer.Cart[1].Qty, app.Customer.Cart[1].Remarks));
            // The first Remove button belongs to the cooker line, which the Yes answer removes.
            app.Tap("<Remove>");
            app.Shows("Are you sure you want to Remove this item from Cart?");
            app.Screen.Answer("Yes");
            Assert.Equal("Toast: This Product has been removed from cart.", LastReport(app));
            Assert.Equal("P1003", Assert.Single(app.Customer.Cart).Code);
            app.Shows("1 | 36 | ₹ 1620.00");
            Assert.DoesNotContain("Pressure Cooker 3 Litre", app.Text);
            app.Tap("Checkout");
            app.Shows("Do you want to Confirm/Checkout Order?");
            app.Screen.Answer("Yes");
            Assert.Equal("Toast: Your orders have been confirmed! Your cart is empty now", LastReport(app));
            app.Shows("No Items present in CART");
            Assert.DoesNotContain("Checkout", app.Text);
            Assert.Empty(app.Customer.Cart);
            var order = app.Customer.Bookings.Last();
            // Checkout turns the remaining line into a Pending booking dated today and empties the
            // server cart.
            Assert.Equal(("P1003", 36, "Pending", DateTime.Today), (order.Code, order.Qty, order.Status, order.Date));
            app.Tap("back.png");
            // Back on the home page, the badge shows no count.
            Assert.Equal("", Badge(app));
        }

        [Fact]
        public void SearchTabGroupsResultsAndEachRowOpensItsPage()
        {
            using var app = new AppSession();
            app.Screen.Tab("Search");
            app.Type("Search:", "cook");
            app.Tap("<Search>");
            string text = app.Text;
            // Results are grouped as categories, then subcategories, then products, and each
            // category and subcategory row carries its count.
            int category = text.IndexOf("# Category"), sub = text.IndexOf("# Sub Category"), products = text.IndexOf("# Products");
            Assert.True(category >= 0 && category < text.IndexOf("Cookware 02") && text.IndexOf("Cookware 02") < sub);
            Assert.True(sub < text.IndexOf("Pressure Cookers 03") && text.IndexOf("Pressure Cookers 03") < products);
            Assert.True(products < text.IndexOf("Code: P1003"));
            app.Shows("Category : Cookware", "Sub Category : Pressure Cookers");
            app.Tap("Cooker Gasket Set");
            Assert.Contains("| Cooker Gasket Set |", Line(app, "back.png"));
            app.Shows("‹ 3/3 ›", "CODE  P1003");
            // Details opened from a search still swipe through the sibling products: going back
            // from 3/3 shows P1002.
            app.Screen.Swipe(false, Nth(app, "‹ 3/3 ›"));
            app.Shows("CODE  P1002");
            app.Tap("back.png");
            app.Tap("Cookware 02");
            app.Shows("Pressure Cookers | 03", "Frying Pans | 02");
            app.Tap("back.png");
            app.Tap("Pressure Cookers 03");
            app.Shows("Pressure Cooker 3 Litre", "Pressure Cooker 5 Litre", "Cooker Gasket Set", "Rate: ₹45.00");
        }

        [Fact]
        public void SearchAsksForTextAndSaysWhenNothingIsFound()
        {
            using var app = new AppSession();
            app.Screen.Tab("Search");
            app.Tap("<Search>");
            Alerted(app, "Please enter Search Text.");
            app.Type("Search:", "cook");
            app.Tap("<Search>");
            // A search with no match replaces the earlier results with the notice.
            app.Type("Search:", "no such thing");
            app.Tap("<Search>");
            app.Shows("No Items present for this criteria");
            Assert.DoesNotContain("Cookware", app.Text);
        }

        [Fact]
        public void NewTabMarksArrivalsUntilOpenedAndKeepsTheMarksAcrossStarts()
        {
            // This is the background marker the screen appends to rows it shows as new.
            const string New = "{bg #A9CEEB}";
            string kept;
            // P1002 is flagged as new on the server before the app starts.
            using (var app = new AppSession(arrange: s => s.FindProduct("P1002").New = true))
            {
                app.Screen.Tab("New");
                foreach (var sub in new[] { "Pressure Cookers | 02", "Frying Pans | 01", "Table Lamps | 01", "Spin Mops | 01" })
                    Assert.EndsWith(New, Line(app, sub));
                app.Tap("Pressure Cookers");
                app.Shows("# New Arrivals", "# Related Products");
                // New arrivals are listed before the related products of the same subcategory.
                Assert.True(app.Text.IndexOf("Pressure Cooker 5 Litre") < app.Text.IndexOf("# Related Products"));
                Assert.True(app.Text.IndexOf("# Related Products") < app.Text.IndexOf("Cooker Gasket Set"));
                Assert.Contains(New, Line(app, "P1001_t.png"));
                Assert.Contains(New, Line(app, "P1002_t.png"));
                Assert.DoesNotContain(New, Line(app, "P1003_t.png"));
                // Opening a product clears its own mark, while the other new product keeps its
                // mark.
                app.Tap("Pressure Cooker 5 Litre");
                app.Shows("‹ 2/2 ›", "CODE  P1002");
                app.Tap("back.png");
                Assert.Contains(New, Line(app, "P1001_t.png"));
                Assert.DoesNotContain(New, Line(app, "P1002_t.png"));
                app.Tap("back.png");
                // Opening the subcategory cleared its mark in the list, while untouched
                // subcategories keep theirs.
                Assert.DoesNotContain(New, Line(app, "Pressure Cookers"));
                Assert.EndsWith(New, Line(app, "Spin Mops"));
                // The marks that have been cleared are kept in properties.json under Home. Copying
                // that file into a new session carries them over.
                kept = File.ReadAllText(Path.Combine(app.Home, "properties.json"));
            }
            using (var again = new AppSession(start: false))
            {
                // The file is written before Start, so the app finds it when it starts.
                File.WriteAllText(Path.Combine(again.Home, "properties.json"), kept);
                again.Screen.Start(ZALNOZA.Droid.MainActivity.LoadApplication);
                again.Screen.Tab("New");
                Assert.DoesNotContain(New, Line(again, "Pressure Cookers"));
                Assert.EndsWith(New, Line(again, "Frying Pans"));
                again.Tap("Pressure Cookers");
                Assert.DoesNotContain(New, Line(again, "P1002_t.png"));
                Assert.Contains(New, Line(again, "P1001_t.png"));
            }
        }

        [Fact]
        public void BookNowKeepsTheQuantityRulesAndTheServersAnswers()
        {
            using var app = new AppSession();
            OpenProduct(app, "Cooker Gasket Set");
            app.Tap("<More Details>");
            // The gasket has an inner pack of 12 and an MOQ of 12, and shows no master carton or
            // video rows.
            app.Shows("INNER PACK  12 Pcs", "MOQ  12");
            Assert.DoesNotContain("MASTER CARTON", app.Text);
            Assert.DoesNotContain("YOUTUBE", app.Text);
            app.Screen.Back();
            app.Tap("<Book Now>");
            app.Tap("<Save>");
            Alerted(app, "Please enter Quantity.");
            int qty = app.Number("Entry:");
            // A lone dot does not count as a quantity, so the total stays 0.00.
            app.Screen.Type(qty, ".");
            app.Shows("= ₹ 0.00");
            app.Screen.Type(qty, "5");
            app.Tap("<Save>");
            // 5 is below the minimum of 12; 18 then passes the minimum but is not a multiple of
            // 12.
            Assert.Equal("Toast: Minimum order quantity for this product is 12. Please add more quantity", LastReport(app));
            app.Screen.Type(qty, "18");
            app.Tap("<Save>");
            Assert.Equal("Toast: Enter Quantity in Multiple of 12", LastReport(app));
            Assert.Empty(app.Customer.Cart);
            // Seeding the cart on the server while the popup is open makes Save refuse the booking
            // as a duplicate. That toast ends with a period, the popup closes, and the seeded 12
            // stays.
            InCart(app.State, 2001, "P1003", 12);
            app.Screen.Type(qty, "24");
            app.Tap("<Save>");
            Assert.Equal("Toast: Item already exists in the cart. Kindly go to your cart and modify the quantity instead.", LastReport(app));
            Assert.Equal(12, Assert.Single(app.Customer.Cart).Qty);
            Assert.DoesNotContain("<Save>", app.Text);
            // Book Now checks the cart first and refuses before opening the popup, with the same
            // message without the period.
            app.Tap("<Book Now>");
            Assert.Equal("Toast: Item already exists in the cart. Kindly go to your cart and modify the quantity instead", LastReport(app));
            Assert.DoesNotContain("<Save>", app.Text);
            // With the product gone from the server, Book Now fails with a toast.
            app.State.Products.RemoveAll(p => p.Code == "P1003");
            app.Tap("<Book Now>");
            Assert.Equal("Toast: Booking Failed. Please try again.", LastReport(app));
        }

        [Fact]
        public void CatalogueAndCartSayWhenTheServerIsOutOfReach()
        {
            using var app = new AppSession(arrange: s => InCart(s, 2001, "P1003", 24));
            app.Tap("mcatg/1.png");
            // Going offline after the category has opened makes the subcategory load fail with an
            // alert and clears the busy marker.
            app.Offline(true);
            app.Tap("Cookware");
            Alerted(app, "Please try again later");
            Assert.DoesNotContain("(busy...)", app.Text);
            app.Offline(false);
            app.Tap("back.png");
            app.Tap("Cookware");
            app.Tap("Pressure Cookers");
            app.Tap("Pressure Cooker 3 Litre");
            app.Tap("<Book Now>");
            app.Screen.Type(app.Number("Entry:"), "2");
            app.Offline(true);
            // An offline save reports failure and leaves the product page with its Book Now
            // button.
            app.Tap("<Save>");
            Assert.Equal("Toast: Booking Failed. Please try again.", LastReport(app));
            app.Shows("] <Book Now>");
            app.Offline(false);
            app.Tap("cart.png");
            app.Offline(true);
            // Offline, both remove and checkout answer with their own toasts and change nothing.
            app.Tap("<Remove>");
            app.Screen.Answer("Yes");
            Assert.Equal("Toast: Issue in removal. Try again later!!", LastReport(app));
            app.Tap("Checkout");
            app.Screen.Answer("Yes");
            Assert.Equal("Toast: Some Issue. Please try again.", LastReport(app));
            app.Offline(false);
            // A refused registration gets the same generic checkout failure. The cart line
            // remains, and no booking is dated today.
            lock (app.State)
                app.Customer.Status = RegStatus.Refused;
            app.Tap("Checkout");
            app.Screen.Answer("Yes");
            Assert.Equal("Toast: Some Issue. Please try again.", LastReport(app));
            Assert.Equal(("P1003", 24), (Assert.Single(app.Customer.Cart).Code, app.Customer.Cart[0].Qty));
            Assert.DoesNotContain(app.Customer.Bookings, b => b.Date == DateTime.Today);
        }

        [Fact]
        public void CartUpdateKeepsTheQuantityRulesAndNoKeepsTheCart()
        {
            using var app = new AppSession(arrange: s => InCart(s, 2001, "P1003", 24));
            app.Tap("cart.png");
            app.Tap("<Edit>");
            int qty = app.Number("Entry:");
            // Update keeps the Book Now rules: an empty quantity alerts, 6 is under the minimum,
            // and 30 is not a multiple of 12.
            app.Screen.Type(qty, "");
            app.Tap("<Update>");
            Alerted(app, "Please enter Quantity.");
            app.Screen.Type(qty, "6");
            app.Tap("<Update>");
            Assert.Equal("Toast: Minimum order quantity for this product is 12. Please add more quantity", LastReport(app));
            app.Screen.Type(qty, "30");
            app.Tap("<Update>");
            Assert.Equal("Toast: Enter Quantity in Multiple of 12", LastReport(app));
            // Back discards the edit, so the cart still shows 24 × 45.00 = 1080.00.
            app.Screen.Back();
            app.Shows("1 | 24 | ₹ 1080.00", "<Checkout / Confirm Order>");
            app.Tap("<Remove>");
            // Answering No to remove and to checkout leaves both the cart and the bookings
            // untouched.
            app.Screen.Answer("No");
            app.Tap("Checkout");
            app.Screen.Answer("No");
            Assert.Equal(24, Assert.Single(app.Customer.Cart).Qty);
            Assert.DoesNotContain(app.Customer.Bookings, b => b.Date == DateTime.Today);
        }
    }
}

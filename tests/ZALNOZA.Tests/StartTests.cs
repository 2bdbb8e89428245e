/*
 * Covers everything from app launch up to the dashboard: update prompts, two-step registration and
 * its checks, the OTP page and its countdown, the guest skip, the start page the server's
 * registration status selects, push token storage, sign-out, the back key and the offline
 * connection page. A default session is an approved device. Passing another device id starts as an
 * unknown phone, and the arrange callback seeds server state such as the OTP lifetime or a pending
 * customer. Countdown checks poll the screen because the timers run on real time. Any change the
 * test makes to server state happens under a lock on that state object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using ZALNOZA.Droid;
using ZALNOZA.Server;

namespace ZALNOZA.Tests
{
    // Issue 6: the start, registration, the push token, sign-out, the back key and the connection page.
    public class StartTests
    {
        /// <summary>
        /// Expected texts on the approval page, shared by several tests.
        /// </summary>
        const string Approved = "Thank you for registering. Your registration is approved.";
        const string Waiting = "Thank you for registering. Your registration is waiting for approval.";

        /// <summary>
        /// Fills all seven step-one fields with values that pass every check, so tapping Step 2
        /// moves on.
        /// </summary>
        static void FillStep1(AppSession app)
        {
            app.Type("Enter Mobile No.", "9876543210");
            app.Type("Enter Full Name.", "Asha Rao");
            app.Type("Enter Email Address", "asha@example.com");
            app.Type("Enter Company Name", "Rao Traders");
            app.Type("Enter City.", "Pune");
            app.Type("Enter State.", "MH");
            app.Type("Enter Area.", "Kothrud");
        }

        static void Alert(AppSession app, string message)
        {
            // Alerts render as a framed box titled with the app's name; the message must be on one
            // of its lines before Ok is answered.
            app.Shows("+-- ZALNOZA --", "| " + message);
            app.Screen.Answer("Ok");
        }

        // The countdowns run on the device's clock: waits (at most a few seconds) until the screen shows what the timer brings.
        static void Until(AppSession app, Func<bool> shown, string what)
        {
            // Polls every 50 ms and fails after 5 seconds, putting the current screen text in the
            // failure message.
            var clock = Stopwatch.StartNew();
            while (!shown())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), $"{what} never showed:\n{app.Text}");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Adds customer 77, bound to the given device, with a fixed OTP valid for two minutes, so
        /// starting on that device finds a record in the given status.
        /// </summary>
        static void Pending(ServerState state, string device, RegStatus status) => state.Customers.Add(new Customer
        {
            Id = 77, DeviceId = device, Status = status, Otp = "4321", OtpExpires = DateTime.Now.AddMinutes(2),
            Profile = { ["USERNAME"] = "Kiran Shah", ["MOBNO"] = "9812345678" }
        });

        [Fact]
        public void ApprovedDeviceOpensTheDashboardWithTheUsersName()
        {
            using var app = new AppSession();
            // An approved device goes straight to Home, with the user's name in the header.
            app.Shows("Tabs: [Home] | Search | New | Account | More", "Ravi Mehta | ");
        }

        [Fact]
        public void UpdatePromptsFollowTheServersVersion()
        {
            // A server version of 6 brings an optional update prompt; Yes opens the update link,
            // and the dashboard never appears.
            using (var app = new AppSession(arrange: s => s.Versions.AndroidVersion = 6))
            {
                app.Shows("| New Version Available!! Do you want to Update Now?", "answer Yes | No");
                app.Screen.Answer("Yes");
                app.Toasted("Launcher: open " + app.State.Versions.Android);
                Assert.DoesNotContain("Tabs:", app.Text);
            }
            using (var app = new AppSession(arrange: s => s.Versions.AndroidVersion = 6))
            {
                // Answering No opens the dashboard and launches nothing.
                app.Screen.Answer("No");
                app.Shows("Ravi Mehta | ");
                Assert.DoesNotContain(app.Screen.Reports, r => r.StartsWith("Launcher"));
            }
            // When the version is marked forced, an alert with only Ok replaces the choice; the
            // update link then opens and no dashboard appears.
            using (var app = new AppSession(arrange: s => (s.Versions.AndroidVersion, s.Versions.AndroidForced) = (4, true)))
            {
                Alert(app, "Please Update Now.");
                app.Toasted("Launcher: open " + app.State.Versions.Android);
                Assert.DoesNotContain("Tabs:", app.Text);
            }
        }

        [Fact]
        public void RegistrationWithTheRightOtpOpensTheDashboardOnceApproved()
        {
            using var app = new AppSession("new-phone");
            app.Shows("Register - Step1", "<Skip >");
            FillStep1(app);
            app.Tap("<Step 2");
            app.Shows("Register- Step2");
            app.Type("Enter Address 1.", "12 MG Road");
            app.Type("Enter GSTIN.", "27ABCDE1234F1Z5");
            app.Tap("<Register>");
            // Register creates the customer in Otp status and reports the SMS; resend stays
            // disabled while the countdown runs.
            app.Shows("OTP\n---", "An OTP has been sent by SMS to 9876543210.", "Please enter it below.", "<Resend OTP> (disabled)");
            Assert.Equal(RegStatus.Otp, app.Customer.Status);
            // The OTP is read from the server record, so the correct value is entered.
            app.Type("Entry:", app.Customer.Otp);
            app.Tap("<Ok>");
            app.Shows(Approved, "<Check for Approval>");
            app.Tap("<Check for Approval>");
            app.Shows("Tabs: [Home]", "Asha Rao | ");
            var me = app.Customer;
            Assert.Equal(RegStatus.Approved, me.Status);
            // The stored record holds the values typed in both steps.
            Assert.Equal(("9876543210", "Asha Rao", "Rao Traders", "12 MG Road", "27ABCDE1234F1Z5"),
                (me["MOBNO"], me["USERNAME"], me["COMPNAME"], me["PAR_ADD1"], me["GSTIN"]));
        }

        [Fact]
        public void StepOneChecksEachFieldWithItsMessage()
        {
            using var app = new AppSession("new-phone");
            // Each failed check alerts and leaves the app on step one.
            void Step2(string message)
            {
                app.Tap("<Step 2");
                Alert(app, message);
                app.Shows("Register - Step1");
            }
            Step2("Please enter Mobile No.");
            const string badMobile = "Please enter a valid 10 digit Mobile No. It should not start with 0 or + ";
            foreach (var mobile in new[] { "0123456789", "+919876543", "987654321" })
            {
                app.Type("Enter Mobile No.", mobile);
                Step2(badMobile);
            }
            app.Type("Enter Mobile No.", "9876543210");
            Step2("Please enter Username");
            app.Type("Enter Full Name.", "Asha Rao");
            app.Type("Enter Email Address", "asha@example");
            Step2("Please enter a valid Email");
            app.Type("Enter Email Address", "");
            Step2("Please enter a valid Company Name.");
            app.Type("Enter Company Name", "Rao");
            Step2("Please enter a valid Company Name.");
            app.Type("Enter Company Name", "Rao Traders");
            Step2("Please enter valid City.");
            app.Type("Enter City.", "Pune");
            Step2("Please enter valid State.");
            app.Type("Enter State.", "MH");
            Step2("Please enter valid Area.");
            app.Type("Enter Area.", "Kothrud");
            app.Tap("<Step 2");
            app.Shows("Register- Step2", "<Register>");
            // No customer record exists until Register is tapped on step two.
            Assert.Null(app.Customer);
        }

        [Fact]
        public void OtpStepCountsDownAndHandlesExpiredWrongResentAndReRegister()
        {
            // The OTP lifetime is set to 1 second so the countdown reaches zero well within the
            // polling limit.
            using var app = new AppSession("new-phone", s => s.OtpExpiry = 1);
            FillStep1(app);
            app.Tap("<Step 2");
            app.Tap("<Register>");
            // The match holds only once the resend button has lost its disabled suffix.
            Until(app, () => app.Text.Contains("] <Resend OTP>"), "Resend enabled at zero");
            var first = app.Customer.Otp;
            app.Type("Entry:", first);
            app.Tap("<Ok>");
            // Even the correct OTP is refused after expiry, and the status stays Otp.
            Alert(app, "OTP Expired.Please click on Resend for New OTP.");
            Assert.Equal(RegStatus.Otp, app.Customer.Status);

            // Raises the lifetime to 120 seconds before resending, so the new countdown starts at
            // two minutes and soon reads 01:5x, and the expiry lies more than 100 seconds ahead.
            lock (app.State)
                app.State.OtpExpiry = 120;
            app.Tap("<Resend OTP>");
            Alert(app, "OTP Sent.");
            app.Shows("An OTP has been sent by SMS to 9876543210.", "<Resend OTP> (disabled)");
            Until(app, () => app.Text.Contains("<Resend OTP(01:5"), "the countdown");
            app.Shows("(01:5", ")> (disabled)");
            Assert.True(app.Customer.OtpExpires > DateTime.Now.AddSeconds(100));

            app.Type("Entry:", "0000");
            app.Tap("<Ok>");
            Alert(app, "Invalid OTP.");
            app.Shows("OTP\n---");
            Assert.Equal(RegStatus.Otp, app.Customer.Status);

            // Re Register deletes the customer record and returns to step one with the mobile
            // number filled in and no Skip button.
            app.Tap("<Re Register>");
            app.Shows("Register - Step1", "Entry: \"9876543210\"");
            Assert.DoesNotContain("<Skip >", app.Text);
            Assert.Null(app.Customer);
        }

        [Fact]
        public void RegisterOtpAndResendSayWhenTheServerIsOutOfReach()
        {
            using var app = new AppSession("new-phone", s => s.OtpExpiry = 1);
            FillStep1(app);
            app.Tap("<Step 2");
            app.Offline(true);
            app.Tap("<Register>");
            Alert(app, "Please try again later");
            // After the failed request, Register is enabled again and no busy marker remains.
            app.Shows("Register- Step2", "] <Register>");
            Assert.DoesNotContain("(busy...)", app.Text);
            app.Offline(false);
            app.Tap("<Register>");
            Until(app, () => app.Text.Contains("] <Resend OTP>"), "Resend enabled at zero");
            // While offline, both a correct OTP and a resend only alert; both buttons stay enabled
            // and the status stays Otp.
            app.Offline(true);
            app.Type("Entry:", app.Customer.Otp);
            app.Tap("<Ok>");
            Alert(app, "Please try again later");
            app.Tap("<Resend OTP>");
            Alert(app, "Please try again later");
            app.Shows("] <Ok>", "] <Resend OTP>");
            Assert.Equal(RegStatus.Otp, app.Customer.Status);
        }

        [Fact]
        public void SkipRegistersAGuest()
        {
            using var app = new AppSession("new-phone");
            // Skip creates an approved guest record with the fixed mobile value asserted below.
            app.Tap("<Skip >");
            app.Shows("Tabs: [Home]", "Guest | ");
            var guest = app.Customer;
            Assert.True(guest.Guest);
            Assert.Equal((RegStatus.Approved, "9999999999"), (guest.Status, guest["MOBNO"]));
        }

        [Fact]
        public void StartShowsRegisterInTheStateTheServerGives()
        {
            // With guests not allowed, step one offers no Skip.
            using (var app = new AppSession("new-phone", s => s.GuestAllowed = false))
            {
                app.Shows("Register - Step1", "<Step 2 >");
                Assert.DoesNotContain("<Skip >", app.Text);
            }
            // The start page follows the seeded status: Otp opens the OTP page with that
            // customer's number, Refused shows a rejection note, and Waiting shows the waiting
            // text.
            using (var app = new AppSession("pending", s => Pending(s, "pending", RegStatus.Otp)))
                app.Shows("OTP\n---", "An OTP has been sent by SMS to 9812345678.");
            using (var app = new AppSession("refused", s => Pending(s, "refused", RegStatus.Refused)))
                app.Shows("Your registration was not accepted. Please contact ZALNOZA Housewares Pvt. Ltd.", "<Check for Approval>");
            using (var app = new AppSession("waiting", s => Pending(s, "waiting", RegStatus.Waiting)))
            {
                app.Shows(Waiting);
                app.Tap("<Check for Approval>");
                app.Shows(Waiting);
                // Approving under the lock makes the next check open the dashboard with the seeded
                // user's name.
                lock (app.State)
                    app.Customer.Status = RegStatus.Approved;
                app.Tap("<Check for Approval>");
                app.Shows("Tabs: [Home]", "Kiran Shah | ");
            }
        }

        [Fact]
        public void PushTokenIsKeptAgainstTheDevice()
        {
            using var app = new AppSession();
            // The static pRegid must be set at start and equal the token the server keeps for the
            // default device.
            Assert.False(string.IsNullOrEmpty(App.pRegid));
            Assert.Equal(App.pRegid, app.State.Tokens["demo-device"].RegId);
        }

        [Fact]
        public void SignOutAsksThenStartsOverAtRegister()
        {
            using var app = new AppSession();
            app.Screen.Tab("More");
            app.Tap("Signout");
            app.Shows("| Are you sure want to Signout?", "answer Cancel | Ok");
            // Cancel leaves More selected and keeps the customer record.
            app.Screen.Answer("Cancel");
            app.Shows("Tabs: Home | Search | New | Account | [More]");
            Assert.NotNull(app.Customer);
            app.Tap("Signout");
            // Ok deletes both the customer record and the device's token, then returns to
            // registration.
            app.Screen.Answer("Ok");
            app.Toasted("Toast: You have been signed out.");
            app.Shows("Register - Step1");
            Assert.Null(app.Customer);
            Assert.False(app.State.Tokens.ContainsKey("demo-device"));
        }

        [Fact]
        public void BackKeyReturnsHomeFromTheTabsAndExitsFromHome()
        {
            using var app = new AppSession();
            // On Home, back asks before exiting; No keeps the app open.
            app.Screen.Back();
            app.Shows("| Do you want to exit?", "answer Yes | No");
            app.Screen.Answer("No");
            // From every other tab, back goes to Home rather than asking to exit.
            foreach (var tab in new[] { "Search", "New", "Account", "More" })
            {
                app.Screen.Tab(tab);
                app.Screen.Back();
                app.Shows("Tabs: [Home] | Search | New | Account | More", "Ravi Mehta | ");
            }
            Assert.False(app.Screen.Closed);
            app.Screen.Back();
            app.Screen.Answer("Yes");
            Assert.True(app.Screen.Closed);
        }

        [Fact]
        public void ServerDownShowsTheConnectionPageAndRetryStartsOver()
        {
            // The session is not started, so the server address can be changed before launch;
            // FreePort supplies a port with nothing listening.
            using var app = new AppSession(start: false);
            int closed = AppSession.FreePort();
            Environment.SetEnvironmentVariable("ZALNOZA_SERVER", "http://127.0.0.1:" + closed);
            app.Screen.Start(MainActivity.LoadApplication);
            const string offline = "Please check your internet connection!!";
            app.Shows("Connection\n---", offline, "<Retry>");
            app.Tap("<Retry>");
            app.Shows(offline);
            // Back on the connection page does not close the app.
            app.Screen.Back();
            Assert.False(app.Screen.Closed);
            app.Shows(offline);

            // A server started on that same port lets the next Retry reach the dashboard; it gets
            // its own mail folder, and its log is discarded.
            var server = SellerServer.StartAsync(new ServerOptions
            {
                HttpPort = closed, SmtpPort = AppSession.FreePort(), MailDir = Path.Combine(app.Home, "mail2"), Log = TextWriter.Null
            }).Result;
            try
            {
                app.Tap("<Retry>");
                app.Shows("Tabs: [Home]", "Ravi Mehta | ");
            }
            finally
            {
                // Disposed in finally so the port is released even if an assertion fails.
                server.DisposeAsync().AsTask().Wait();
            }
        }
    }
}

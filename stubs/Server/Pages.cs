// Stand-in for the seller's server: the .aspx pages the app calls, each working on the server's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;

namespace ZALNOZA.Server
{
    sealed class Call
    {
        public ServerState State;
        public HttpRequest Request;
        public string FileName;
        public byte[] File;
        public Action<string> Log;

        public string Q(string name) => Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

        public int Int(string name) => int.TryParse(Q(name), out var v) ? v : 0;

        public decimal Dec(string name) => decimal.TryParse(Q(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

        public Customer Device => State.FindByDevice(Q("unid"));

        public Customer Me => Device is { Status: RegStatus.Approved } c ? c : null;

        public string Url(string path) => string.IsNullOrEmpty(path) ? "" : "http://" + Request.Host + path;

        public string Store(string folder)
        {
            var path = folder + Path.GetFileName(FileName);
            State.Images[path] = File;
            return path;
        }
    }

    static class Pages
    {
        static readonly Dictionary<string, MethodInfo> all = typeof(Pages)
            .GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Where(m => m.GetParameters() is [{ ParameterType: var t }] && t == typeof(Call))
            .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);
        static readonly object[] Empty = Array.Empty<object>();
        static readonly string[] ProfileFields = { "username", "mobno", "email", "compname", "area", "city", "state", "ref",
            "saletax", "cst", "pin", "transport", "remarks", "par_add1", "par_add2", "par_add3", "gstin" };
        const string WaitingMessage = "Thank you for registering. Your registration is waiting for approval.";

        public static MethodInfo Find(string page) => all.GetValueOrDefault(page);

        static object[] Row(object row) => new[] { row };

        static string D(DateTime d) => d.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

        static decimal Amount(int qty, decimal rate) => Math.Round(qty * rate, 2);

        // Registration and the device

        public static object ChkUid(Call c)
        {
            var cu = c.Device;
            if (cu == null)
                return Row(new { result = 250, autologin = c.State.GuestAllowed ? 1 : 0 });
            switch (cu.Status)
            {
                case RegStatus.Otp:
                    return Row(new { result = 10, otptext = OtpText(cu), otpexpiry = OtpLeft(cu) });
                case RegStatus.Waiting:
                    return Row(new { result = 2, message = WaitingMessage });
                case RegStatus.Refused:
                    return Row(new { result = 0, message = "Your registration was not accepted. Please contact " + c.State.Company["COMPNAME"] + "." });
            }
            var v = c.State.Versions;
            return Row(new
            {
                result = 1, name = cu["USERNAME"], id = cu.Id,
                android = v.Android, android_version = v.AndroidVersion, android_compupd = v.AndroidForced ? "1" : "0",
                ios = v.Ios, ios_version = v.IosVersion, ios_compupd = v.IosForced ? "1" : "0",
                outstand = cu.Outstanding.Count > 0 ? 1 : 0, imgidpath = c.Url(cu.Picture)
            });
        }

        public static object UpdateRegId(Call c)
        {
            if (string.IsNullOrEmpty(c.Q("unid")))
                return Row(new { result = 0 });
            c.State.Tokens[c.Q("unid")] = new PushTokens { RegId = c.Q("regid") ?? "", ApnsId = c.Q("apnsid") ?? "" };
            return Row(new { result = 1 });
        }

        public static object RegisterApp(Call c)
        {
            var mob = c.Q("mobno") ?? "";
            var guest = mob == "9999999999" && c.State.GuestAllowed;
            var cu = c.Device ?? (guest ? null : c.State.Customers.FirstOrDefault(x => x.DeviceId == null && !x.Guest && x["MOBNO"] == mob));
            if (cu == null)
            {
                cu = new Customer { Id = c.State.Customers.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1 };
                c.State.Customers.Add(cu);
            }
            cu.DeviceId = c.Q("unid");
            cu.Guest = guest;
            foreach (var f in ProfileFields)
                cu.Profile[f.ToUpperInvariant()] = c.Q(f) ?? "";
            if (!string.IsNullOrEmpty(c.Q("regid")) || !string.IsNullOrEmpty(c.Q("apnsid")))
                UpdateRegId(c);
            if (guest)
            {
                cu.Status = RegStatus.Approved;
                return Row(new { result = 1, message = "Registered as guest." });
            }
            SendOtp(c, cu);
            return Row(new { result = 10, otptext = OtpText(cu), otpexpiry = OtpLeft(cu) });
        }

        public static object ChkAppOtp(Call c)
        {
            var cu = c.Device;
            if (cu == null || cu.Status != RegStatus.Otp)
                return Row(new { result = 0, message = "No OTP is waiting for this device." });
            if (DateTime.Now >= cu.OtpExpires)
                return Row(new { result = 2, message = "OTP expired." });
            if (c.Q("otp") != cu.Otp)
                return Row(new { result = 0, message = "Invalid OTP." });
            cu.Otp = null;
            cu.Status = c.State.ApprovalWaits ? RegStatus.Waiting : RegStatus.Approved;
            return Row(new { result = 1, message = cu.Status == RegStatus.Waiting ? WaitingMessage : "Thank you for registering. Your registration is approved." });
        }

        public static object ResendOtp(Call c)
        {
            var cu = c.Device;
            if (cu == null || cu.Status != RegStatus.Otp)
                return Row(new { result = 0, message = "No OTP is waiting for this device." });
            SendOtp(c, cu);
            return Row(new { result = 1, otptext = OtpText(cu), otpexpiry = OtpLeft(cu) });
        }

        public static object DeleteRegister(Call c)
        {
            var cu = c.Device;
            if (cu == null)
                return Row(new { result = 0, message = "This device is not registered." });
            if (cu.Bookings.Count + cu.CustomOrders.Count + cu.Dispatches.Count + cu.Outstanding.Count == 0)
                c.State.Customers.Remove(cu);
            else
                cu.DeviceId = null;
            return Row(new { result = 1, message = "Registration deleted." });
        }

        public static object Logout(Call c)
        {
            var cu = c.Device;
            if (cu == null)
                return Row(new { result = 0, message = "This device is not registered." });
            cu.DeviceId = null;
            c.State.Tokens.Remove(c.Q("unid"));
            return Row(new { result = 1, message = "You have been signed out." });
        }

        static void SendOtp(Call c, Customer cu)
        {
            cu.Status = RegStatus.Otp;
            cu.Otp = Random.Shared.Next(1000, 10000).ToString();
            cu.OtpExpires = DateTime.Now.AddSeconds(c.State.OtpExpiry);
            // In this stub the OTP goes only to the log, although OtpText tells the user it was
            // sent by SMS, as a live registration server would do.
            c.Log("SMS to " + cu["MOBNO"] + ": OTP " + cu.Otp);
        }

        static string OtpText(Customer cu) => "An OTP has been sent by SMS to " + cu["MOBNO"] + ".\\nPlease enter it below.";

        static int OtpLeft(Customer cu) => Math.Max(0, (int)Math.Ceiling((cu.OtpExpires - DateTime.Now).TotalSeconds));

        // Profile

        public static object getUser(Call c)
        {
            var me = c.Me;
            if (me == null)
                return Empty;
            var row = ProfileFields.Skip(1).ToDictionary(f => f.ToUpperInvariant(), f => (object)me[f.ToUpperInvariant()]);
            row["IMG"] = c.Url(me.Picture);
            return Row(row);
        }

        public static object UpdateUser(Call c)
        {
            var me = c.Me;
            if (me == null)
                return Row(new { result = 0 });
            foreach (var f in ProfileFields.Where(f => c.Q(f) != null))
                me.Profile[f.ToUpperInvariant()] = c.Q(f);
            return Row(new { result = 1 });
        }

        public static object updProfilePic(Call c)
        {
            var cu = c.State.Customers.FirstOrDefault(x => x.Id.ToString() == Path.GetFileNameWithoutExtension(c.FileName));
            if (cu == null || c.File == null)
                return Row(new { result = 0 });
            cu.Picture = c.Store("/images/profile/");
            return Row(new { result = 1, IMG = c.Url(cu.Picture) });
        }

        // Catalogue

        public static object getMainCatg(Call c) =>
            c.State.MainCategories.Select(m => new { CCODE = m.Code, NAME = m.Name, PRD_IMAGE = c.Url(m.Image) }).ToList();

        public static object getCategory(Call c)
        {
            var cats = c.State.Categories.Where(x => x.Main == c.Int("mcatg")).ToList();
            var rows = new List<object>();
            foreach (var h in c.State.Headings.Where(h => cats.Any(x => x.FavOrder == h.FavOrder)))
            {
                rows.Add(new { CCODE = 0, CATEGORY = h.Name, PRD_IMAGE = "", CNT = 0, FAVORDER = h.FavOrder, ORD = 0 });
                rows.AddRange(cats.Where(x => x.FavOrder == h.FavOrder).Select(x => new
                {
                    CCODE = x.Code, CATEGORY = x.Name, PRD_IMAGE = c.Url(x.Image),
                    CNT = c.State.SubCategories.Count(s => s.Category == x.Code), FAVORDER = x.FavOrder, ORD = 1
                }));
            }
            return rows;
        }

        public static object getSubCategory(Call c)
        {
            var fresh = c.Q("ntype") == "N";
            var all = string.IsNullOrEmpty(c.Q("category")) && fresh;
            return c.State.SubCategories.Where(s => all || s.Category == c.Int("category"))
                .Select(s => new { s, n = c.State.Products.Count(p => p.SubCatg == s.Code && (p.New || !fresh)) })
                .Where(x => x.n > 0 || !fresh)
                .Select(x => new { CCODE = x.s.Code, SUBCATG = x.s.Name, PRD_IMAGE = c.Url(x.s.Image), CNT = x.n }).ToList();
        }

        public static object getPrdList(Call c)
        {
            var inSub = c.State.Products.Where(p => p.SubCatg == c.Int("subcatg"));
            var list = c.Q("ntype") switch
            {
                "N" => inSub.Where(p => p.New),
                "R" => inSub.SelectMany(p => p.Related).Distinct().Select(c.State.FindProduct).Where(p => p != null),
                _ => inSub
            };
            return list.Select(p => ProductRow(c, p)).ToList();
        }

        public static object getProducts(Call c) => Matching(c).Select(p => ProductRow(c, p)).ToList();

        public static object Miscsearch(Call c)
        {
            var t = c.Q("cnd") ?? "";
            var rows = new List<object>();
            rows.AddRange(c.State.Categories.Where(x => x.Name.Contains(t, StringComparison.OrdinalIgnoreCase)).Select(x => new
            {
                SEARCHORD = 1, CCODE = x.Code, NAME = x.Name, CNT = c.State.SubCategories.Count(s => s.Category == x.Code), SCATGYESNO = 1
            }));
            rows.AddRange(c.State.SubCategories.Where(x => x.Name.Contains(t, StringComparison.OrdinalIgnoreCase)).Select(x => new
            {
                SEARCHORD = 2, CCODE = x.Code, NAME = x.Name, CNT = c.State.Products.Count(p => p.SubCatg == x.Code), SCATGYESNO = 1
            }));
            foreach (var p in Matching(c))
            {
                var row = ProductRow(c, p);
                row["SEARCHORD"] = 3;
                row["SCATGYESNO"] = 0;
                rows.Add(row);
            }
            return rows;
        }

        static IEnumerable<Product> Matching(Call c)
        {
            var t = c.Q("cnd") ?? "";
            return c.State.Products.Where(p => p.Name.Contains(t, StringComparison.OrdinalIgnoreCase) || p.Code.Contains(t, StringComparison.OrdinalIgnoreCase));
        }

        static Dictionary<string, object> ProductRow(Call c, Product p)
        {
            var sub = c.State.SubCategories.First(s => s.Code == p.SubCatg);
            var row = new Dictionary<string, object>
            {
                ["PRD_CODE"] = p.Code, ["PRD_NAME"] = p.Name, ["CATEGORY"] = c.State.Categories.First(x => x.Code == sub.Category).Name,
                ["SUBCATG"] = sub.Name, ["RATE"] = p.Rate, ["MOQ"] = p.Moq, ["MCARTON"] = p.MCarton ?? "", ["INNERPACK"] = p.InnerPack ?? "",
                ["PRD_UNIT"] = p.Unit, ["PRD_DESC"] = p.Desc ?? "", ["YOUTUBE"] = p.Youtube ?? "", ["HSN_SC"] = p.Hsn ?? "",
                ["GSTTAX"] = p.GstTax, ["BALANCE"] = p.Stock, ["DISC"] = p.Disc, ["INSTOCK"] = p.Stock > 0 ? 1 : 0, ["TIMG"] = c.Url(p.Thumb)
            };
            for (var i = 0; i <= 3; i++)
                row["IMG" + (i == 0 ? "" : i)] = c.Url(p.Picture(i));
            for (var i = 1; i <= 3; i++)
                row["IMGYESNO" + i] = c.State.Images.ContainsKey(p.Picture(i)) ? 1 : 0;
            return row;
        }

        // Cart and orders

        public static object chkProduct(Call c)
        {
            var me = c.Me;
            var p = c.State.FindProduct(c.Q("prd_code"));
            return Row(new { status = me == null ? 0 : p == null ? 3 : me.Cart.Any(l => l.Code == p.Code) ? 2 : 1 });
        }

        public static object SaveCart(Call c) =>
            Row(new { result = AddToCart(c, c.State.FindProduct(c.Q("prd_code")), c.Int("quantity"), c.Q("remarks")) });

        static int AddToCart(Call c, Product p, int qty, string remarks)
        {
            var me = c.Me;
            if (me == null)
                return 0;
            if (p == null || qty <= 0)
                return 3;
            if (me.Cart.Any(l => l.Code == p.Code))
                return 2;
            me.Cart.Add(new CartLine { BillNo = ++c.State.LastBillNo, Code = p.Code, Qty = qty, Rate = p.Rate, Remarks = remarks ?? "", Date = DateTime.Today });
            return 1;
        }

        public static object getCart(Call c) => Row(new { CNT = c.Me?.Cart.Count ?? 0 });

        public static object getCartDet(Call c) => c.Me?.Cart.Select(l =>
        {
            var p = c.State.FindProduct(l.Code);
            return new
            {
                BILLNO = l.BillNo, PRD_CODE = p.Code, PRD_NAME = p.Name, PRD_UNIT = p.Unit, QUANTITY = l.Qty, QTY = l.Qty + " " + p.Unit,
                RATE = l.Rate, AMT = Amount(l.Qty, l.Rate), MOQ = p.Moq, REMARKS = l.Remarks, BILLDATE = D(l.Date), IMAGENAME = c.Url(p.Thumb)
            };
        }).ToList() ?? (object)Empty;

        public static object UpdateCart(Call c)
        {
            var me = c.Me;
            if (me == null)
                return Row(new { result = 0 });
            var line = me.Cart.FirstOrDefault(l => l.BillNo == c.Int("billno"));
            if (line == null || c.Int("quantity") <= 0)
                return Row(new { result = 2 });
            line.Qty = c.Int("quantity");
            line.Remarks = c.Q("remarks") ?? "";
            return Row(new { result = 1 });
        }

        public static object DeleteCart(Call c) => Row(new { result = c.Me?.Cart.RemoveAll(l => l.BillNo == c.Int("billno")) > 0 ? 1 : 0 });

        public static object SaveOrder(Call c)
        {
            var me = c.Me;
            if (me == null || me.Cart.Count == 0)
                return Row(new { result = me == null ? 0 : 2 });
            var vch = ++c.State.LastVch;
            me.Bookings.AddRange(me.Cart.Select(l =>
            {
                var p = c.State.FindProduct(l.Code);
                return new OrderLine
                {
                    Vch = vch, Date = DateTime.Today, Code = p.Code, Name = p.Name, Unit = p.Unit, Qty = l.Qty, Rate = l.Rate,
                    Remarks = l.Remarks, Status = "Pending", Comment = "", Image = p.Thumb
                };
            }));
            me.Cart.Clear();
            return Row(new { result = 1 });
        }

        public static object getBooking(Call c) => Summary(c, c.Me?.Bookings);

        public static object getCustomOrder(Call c) => Summary(c, c.Me?.CustomOrders);

        public static object getBookdetail(Call c) => Detail(c, c.Me?.Bookings);

        public static object getCustomDetail(Call c) => Detail(c, c.Me?.CustomOrders);

        static object Summary(Call c, List<OrderLine> lines) => lines?.GroupBy(o => o.Date).OrderByDescending(g => g.Key).Select(g => new
        {
            BILLDATE = D(g.Key), BDATE = g.Key.ToString("dd MMM yyyy", CultureInfo.InvariantCulture),
            QUANTITY = g.Sum(o => o.Qty), AMT = g.Sum(o => Amount(o.Qty, o.Rate))
        }).ToList() ?? (object)Empty;

        static object Detail(Call c, List<OrderLine> lines) => lines?.Where(o => D(o.Date) == c.Q("date")).Select(o => new
        {
            VCH = o.Vch, PRD_CODE = o.Code, PRD_NAME = o.Name, PRD_UNIT = o.Unit, QUANTITY = o.Qty, RATE = o.Rate, AMT = Amount(o.Qty, o.Rate),
            REMARKS = o.Remarks, STATUS = o.Status, COMMENT = o.Comment, IMAGENAME = c.Url(o.Image)
        }).ToList() ?? (object)Empty;

        public static object CustomOrder(Call c)
        {
            var me = c.Me;
            var qty = c.Int("quantity");
            if (me == null || string.IsNullOrWhiteSpace(c.Q("prd_name")) || qty <= 0)
                return Row(new { result = 0 });
            var no = ++c.State.LastCustomNo;
            me.CustomOrders.Add(new OrderLine
            {
                Vch = no, Date = DateTime.Today, Code = "", Name = c.Q("prd_name"), Unit = "", Qty = qty, Rate = c.Dec("rate"),
                Remarks = c.Q("remarks") ?? "", Status = "Pending", Comment = "", Image = ""
            });
            return Row(new { result = no });
        }

        public static object UploadCustImg(Call c)
        {
            var order = c.State.Customers.SelectMany(x => x.CustomOrders).FirstOrDefault(o => o.Vch.ToString() == Path.GetFileNameWithoutExtension(c.FileName));
            if (order == null || c.File == null)
                return Row(new { result = 0 });
            order.Image = c.Store("/images/custom/");
            return Row(new { result = 1, IMG = c.Url(order.Image) });
        }

        // Accounts

        public static object getDispatch(Call c)
        {
            var me = c.Me;
            return me?.Dispatches.Select(d => new
            {
                VCHKEY = d.VchKey, VCHNO = d.VchNo, BILLDATE = D(d.Date), PAR_NAME = me["COMPNAME"], AMOUNT = d.Lines.Sum(l => Amount(l.Qty, l.Rate))
            }).ToList() ?? (object)Empty;
        }

        public static object getDisptachDet(Call c)
        {
            var me = c.Me;
            var d = me?.Dispatches.FirstOrDefault(x => x.VchKey == c.Q("vchkey"));
            if (d == null)
                return Empty;
            var m = c.State.Mail;
            return d.Lines.Select((l, i) =>
            {
                var p = c.State.FindProduct(l.Code);
                var row = new Dictionary<string, object>
                {
                    ["RKEY"] = l.RKey, ["SER_NO"] = i + 1, ["PRD_CODE"] = p.Code, ["PRD_NAME"] = p.Name, ["PRD_UNIT"] = p.Unit,
                    ["QUANTITY"] = l.Qty, ["QTY"] = l.Qty + " " + p.Unit, ["RATE"] = l.Rate, ["AMOUNT"] = Amount(l.Qty, l.Rate), ["MOQ"] = p.Moq,
                    ["REMARKS"] = l.Remarks ?? "", ["IMAGENAME"] = c.Url(p.Thumb), ["BILLDATE"] = D(d.Date), ["VCHNO"] = d.VchNo,
                    ["PAR_NAME"] = me["COMPNAME"], ["NARRATION"] = d.Narration ?? "", ["SMTPSER"] = "127.0.0.1", ["SMTPPORT"] = c.State.SmtpPort,
                    ["SMTPSSL"] = 0, ["CEMAIL"] = m.Address, ["EPASSWD"] = m.Password, ["EMAILDISPNAME"] = m.DisplayName,
                    ["SUBJECT"] = m.Subject.Replace("{VCHNO}", d.VchNo), ["EMAILBODY"] = m.Body, ["CC"] = m.Cc
                };
                for (var n = 0; n < 10; n++)
                    row["OF" + (n + 1)] = d.Of.ElementAtOrDefault(n) ?? "";
                return row;
            }).ToList();
        }

        public static object Rebook(Call c)
        {
            var line = c.Me?.Dispatches.SelectMany(d => d.Lines).FirstOrDefault(l => l.RKey == c.Q("rkey"));
            return Row(new { result = AddToCart(c, line == null ? null : c.State.FindProduct(line.Code), c.Int("qty"), c.Q("remarks")) });
        }

        public static object getOs(Call c)
        {
            var me = c.Me;
            return me?.Outstanding.Select(b => new
            {
                VCHKEY = b.VchKey, VCHNO = b.VchNo, BILLDATE = D(b.Date), PAR_NAME = me["COMPNAME"], TYPE = b.Type, AMT = b.Amount, BALANCE = b.Balance
            }).ToList() ?? (object)Empty;
        }

        public static object getLedger(Call c)
        {
            var me = c.Me;
            return me?.Ledger.Select(e => new
            {
                FYDATE = me.FyDate, OPNBAL = me.OpeningBalance, VCHNO = e.VchNo, BILLDATE = D(e.Date), DEBIT = e.Debit, CREDIT = e.Credit
            }).ToList() ?? (object)Empty;
        }

        // Seller's texts and feedback

        public static object getCDet(Call c) => Row(c.State.Company);

        public static object AboutUs(Call c) => Row(c.State.About);

        public static object TC(Call c) => Row(c.State.Terms);

        public static object ShareMsg(Call c) => Row(new { SHAREMSG = c.State.ShareMessage });

        public static object SaveFeedback(Call c)
        {
            var me = c.Me;
            if (me == null)
                return Row(new { result = 0 });
            c.State.Feedback.Add(new Feedback { DeviceId = me.DeviceId, CustomerId = me.Id, Remarks = c.Q("remarks"), Time = DateTime.Now });
            return Row(new { result = 1 });
        }
    }
}

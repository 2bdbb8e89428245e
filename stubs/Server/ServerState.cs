// Stand-in for the seller's server: its data (catalogue, customers, carts, orders, accounts), seeded from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZALNOZA.Server
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RegStatus { Otp, Waiting, Approved, Refused }

    public sealed class ServerState
    {
        public Dictionary<string, string> Company, About, Terms;
        public string ShareMessage;
        public AppVersions Versions;
        public bool GuestAllowed;
        public int OtpExpiry = 120;
        public bool ApprovalWaits;
        public MailSettings Mail;
        public int SmtpPort;
        public List<Heading> Headings = new();
        public List<MainCategory> MainCategories = new();
        public List<Category> Categories = new();
        public List<SubCategory> SubCategories = new();
        public List<Product> Products = new();
        public List<Customer> Customers = new();
        public Dictionary<string, PushTokens> Tokens = new();
        public List<Feedback> Feedback = new();
        public List<ReceivedMail> Mails = new();
        [JsonIgnore] public Dictionary<string, byte[]> Images = new(StringComparer.OrdinalIgnoreCase);
        internal int LastBillNo, LastVch, LastCustomNo;

        public static ServerState Load(string file)
        {
            var state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(file));
            foreach (var path in state.MainCategories.Select(m => m.Image).Concat(state.Categories.Select(c => c.Image))
                .Concat(state.SubCategories.Select(s => s.Image)).Concat(state.Products.SelectMany(p => p.ImagePaths())))
                state.Images[path] = Placeholder.Png;
            var orders = state.Customers.SelectMany(c => c.Bookings);
            state.LastBillNo = state.Customers.SelectMany(c => c.Cart).Select(l => l.BillNo).DefaultIfEmpty(1000).Max();
            state.LastVch = orders.Select(o => o.Vch).DefaultIfEmpty(1000).Max();
            state.LastCustomNo = state.Customers.SelectMany(c => c.CustomOrders).Select(o => o.Vch).DefaultIfEmpty(5000).Max();
            return state;
        }

        public Customer FindByDevice(string deviceId) =>
            string.IsNullOrEmpty(deviceId) ? null : Customers.FirstOrDefault(c => c.DeviceId == deviceId);

        public Product FindProduct(string code) =>
            Products.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class AppVersions
    {
        public string Android, Ios;
        public int AndroidVersion, IosVersion;
        public bool AndroidForced, IosForced;
    }

    public sealed class MailSettings
    {
        public string Address, Password, DisplayName, Subject, Body, Cc;
    }

    public sealed class Heading
    {
        public int FavOrder;
        public string Name;
    }

    public sealed class MainCategory
    {
        public int Code;
        public string Name;
        public string Image => "/images/mcatg/" + Code + ".png";
    }

    public sealed class Category
    {
        public int Code, Main, FavOrder;
        public string Name;
        public string Image => "/images/catg/" + Code + ".png";
    }

    public sealed class SubCategory
    {
        public int Code, Category;
        public string Name;
        public string Image => "/images/scatg/" + Code + ".png";
    }

    public sealed class Product
    {
        public string Code, Name, Unit, Desc, Youtube, Hsn, MCarton, InnerPack;
        public int SubCatg, Moq, Pictures;
        public decimal Rate, GstTax, Disc;
        public int Stock;
        public bool New;
        public List<string> Related = new();
        public string Thumb => "/images/products/" + Code + "_t.png";

        public string Picture(int n) => n > Pictures ? "" : "/images/products/" + Code + (n == 0 ? "" : "_" + n) + ".png";

        public IEnumerable<string> ImagePaths() => Enumerable.Range(0, Pictures + 1).Select(Picture).Append(Thumb);
    }

    public sealed class Customer
    {
        public int Id;
        public string DeviceId;
        public RegStatus Status;
        public bool Guest;
        public Dictionary<string, string> Profile = new();
        public string Otp;
        public DateTime OtpExpires;
        public string Picture;
        public List<CartLine> Cart = new();
        public List<OrderLine> Bookings = new(), CustomOrders = new();
        public List<Dispatch> Dispatches = new();
        public List<Bill> Outstanding = new();
        public string FyDate;
        public decimal OpeningBalance;
        public List<LedgerEntry> Ledger = new();

        public string this[string field] => Profile.TryGetValue(field, out var v) && v != null ? v : "";
    }

    public sealed class CartLine
    {
        public int BillNo, Qty;
        public string Code, Remarks;
        public decimal Rate;
        public DateTime Date;
    }

    public sealed class OrderLine
    {
        public int Vch, Qty;
        public DateTime Date;
        public string Code, Name, Unit, Remarks, Status, Comment, Image;
        public decimal Rate;
    }

    public sealed class Dispatch
    {
        public string VchKey, VchNo, Narration;
        public DateTime Date;
        public string[] Of = new string[10];
        public List<DispatchLine> Lines = new();
    }

    public sealed class DispatchLine
    {
        public string RKey, Code, Remarks;
        public int Qty;
        public decimal Rate;
    }

    public sealed class Bill
    {
        public string VchKey, VchNo, Type;
        public DateTime Date;
        public decimal Amount, Balance;
    }

    public sealed class LedgerEntry
    {
        public string VchNo;
        public DateTime Date;
        public decimal Debit, Credit;
    }

    public sealed class PushTokens
    {
        public string RegId, ApnsId;
    }

    public sealed class Feedback
    {
        public string DeviceId, Remarks;
        public int CustomerId;
        public DateTime Time;
    }

    public sealed class ReceivedMail
    {
        public string From, Subject, File;
        public List<string> To = new(), Attachments = new();
    }
}

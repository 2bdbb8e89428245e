using System;
using System.Linq;
using System.Threading;
using Xunit;
using Xunit.Abstractions;

namespace ZALNOZA.Tests
{
    public class StartTests
    {
        readonly ITestOutputHelper o;
        public StartTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Probe()
        {
            using var app = new AppSession("fresh-1");
            app.Type("Enter Mobile No.", "9876543210");
            app.Type("Enter Full Name.", "Asha Rao");
            app.Type("Enter Company Name", "Rao Traders");
            app.Type("Enter Area.", "Kothrud");
            app.Type("Enter City.", "Pune");
            app.Type("Enter State.", "MH");
            app.Tap("<Step 2 >");
            app.Tap("<Register>");
            o.WriteLine(app.Text);
            Thread.Sleep(2500);
            o.WriteLine(app.Text);
            o.WriteLine(string.Join("\n", app.Screen.Reports));
        }
    }
}

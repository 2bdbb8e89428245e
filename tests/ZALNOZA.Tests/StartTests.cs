using Xunit;

namespace ZALNOZA.Tests
{
    public class StartTests
    {
        [Fact]
        public void ApprovedDeviceOpensTheDashboardWithTheUsersName()
        {
            using var app = new AppSession();
            app.Shows("Ravi Mehta");
        }
    }
}

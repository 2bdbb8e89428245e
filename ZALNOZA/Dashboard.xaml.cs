/*
 * Builds a tabbed page with Android tabs at the bottom and gray and blue tab colors, and can
 * switch back to the first tab.
 */
using ZALNOZA;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ZALNOZA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : Xamarin.Forms.TabbedPage
    {
        public Dashboard()
        {
            InitializeComponent();

            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            UnselectedTabColor = Color.FromHex("#AFB3B2");
            SelectedTabColor = Color.FromHex("#0262ad");
        }

        public void ShowHome()
        {
        	// Needs at least one child page, or this index throws.
        	this.CurrentPage = this.Children[0];
        }
    }
}

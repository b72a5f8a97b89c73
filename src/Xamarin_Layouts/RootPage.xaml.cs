/*
 * Master-detail root page that keeps the master pane beside the detail only in landscape.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin_Layouts
{
    public partial class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            this.MasterBehavior = MasterBehavior.SplitOnLandscape;
            InitializeComponent();
        }

    }
}

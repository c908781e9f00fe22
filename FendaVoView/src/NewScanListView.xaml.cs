using System.Windows;
using System.Windows.Controls;

namespace FendaVo.View
{
    /// <summary>
    /// Interaction logic for NewScanListView.xaml
    /// </summary>
    public partial class NewScanListView : UserControlBase
    {
        public NewScanListView()
        {
            // Loads NewScanListView.xaml; the named LayoutRoot field stays null until this runs.
            InitializeComponent();
        }
    }
}

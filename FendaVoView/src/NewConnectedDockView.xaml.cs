/*
 * Code-behind for a XAML user control whose constructor only loads its markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace FendaVo.View
{
    /// <summary>
    /// Interaction logic for NewConnectedDockView.xaml
    /// </summary>
    public partial class NewConnectedDockView : UserControlBase
    {
        public NewConnectedDockView()
        {
            // Builds the XAML-declared elements, so it must run before they are used.
            InitializeComponent();    
        }
    }
}

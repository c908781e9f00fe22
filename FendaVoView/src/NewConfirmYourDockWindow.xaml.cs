/*
 * Code-behind for a WPF window that loads its XAML-defined content and closes itself when its
 * button's click handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendaVo.View
{
    /// <summary>
    /// Interaction logic for NewConfirmYourDockWindow.xaml
    /// </summary>
    public partial class NewConfirmYourDockWindow : ViewBase
    {
        public NewConfirmYourDockWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Close works whether the window was opened with Show or ShowDialog.
            this.Close();
        }

    }
}

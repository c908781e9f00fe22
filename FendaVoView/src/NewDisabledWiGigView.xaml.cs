namespace FendaVo.View
{
    /// <summary>
    /// Interaction logic for NewDisabledWiGigView.xaml
    /// </summary>
    public partial class NewDisabledWiGigView : UserControlBase
    {
        public NewDisabledWiGigView()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

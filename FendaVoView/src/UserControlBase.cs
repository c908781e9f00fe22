using System.Windows.Controls;

namespace FendaVo.View
{
    /// <summary>
    /// Base of the program's views.
    /// </summary>
    public class UserControlBase : UserControl
    {
    }
}

using System.Windows;

namespace FendaVo.View
{
    /// <summary>
    /// Base of the program's windows.
    /// </summary>
    public class ViewBase : Window
    {
    }
}

using System.Windows;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Base of the windows Zalbefen shows, the shell window and the message box host; each is
    /// drawn by its own style in the theme.
    /// </summary>
    public class ZalbefenWindow : Window
    {
    }
}

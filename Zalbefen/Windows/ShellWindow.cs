using System.Windows;
using Zalbefen.Services;
using Zalbefen.Module;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Represents a window used by the Shell Service.
    /// </summary>
    public class ShellWindow : ZalbefenWindow
    {
        /// <summary>
        /// Points the default style key at ShellWindow so WPF uses its own theme style, not the
        /// base window's style.
        /// </summary>
        static ShellWindow() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShellWindow), new FrameworkPropertyMetadata(typeof(ShellWindow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellWindow" /> class.
        /// </summary>
        public ShellWindow() : base()
        {
        }        
    }
}

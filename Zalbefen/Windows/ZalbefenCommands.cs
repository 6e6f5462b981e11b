using System.Windows.Input;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Helper class containing references to all known <see cref="RoutedCommand" /> instances.
    /// </summary>
    public static class ZalbefenCommands
    {
        /// <summary>
        /// Identifies the <see cref="RoutedCommand" /> to logout.
        /// </summary>
        public static readonly RoutedCommand Logout = new RoutedCommand("Logout", typeof(ZalbefenCommands));

        /// <summary>
        /// Identifies the <see cref="RoutedCommand" /> to execute a shell restart.
        /// </summary>
        public static readonly RoutedCommand Restart = new RoutedCommand("Restart", typeof(ZalbefenCommands));

        /// <summary>
        /// Identifies the <see cref="RoutedCommand" /> that sets the <see cref="Region.CurrentModule"/>.
        /// </summary>
        public static readonly RoutedCommand SetActiveModule = new RoutedCommand("SetActiveModule", typeof(ZalbefenCommands));
    }
}

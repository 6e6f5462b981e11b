/*
 * Aliases share values, so Hand, Error and Stop are the same icon, as are Exclamation and Warning,
 * and Asterisk and Information.
 */
namespace Zalbefen.Windows
{
    public enum MessageBoxIcon
    {
        None = 0,
        Hand = 0x10,
        Error = 0x10,
        Stop = 0x10,
        Question = 0x20,
        Exclamation = 0x30,
        Warning = 0x30,
        Asterisk = 0x40,
        Information = 0x40
    }
}

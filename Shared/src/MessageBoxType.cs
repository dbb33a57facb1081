/*
 * Message box kinds, numbered from 0, so Warning is the default value.
 */
namespace Shared
{
    public enum MessageBoxType
    {
        Warning,
        Error,
        Information,
        Question,
        Monitor
    }
}

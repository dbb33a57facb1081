/*
 * Ready is 0, so it is the default value.
 */
namespace Shared
{
    public enum OpManagerState
    {
        Ready,
        RUN,
        COMPLETED,
        INTERRUPTED
    }
}

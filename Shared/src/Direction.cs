namespace Shared
{
    // module direction: 0 = in, 1 = out
    public enum Direction
    {
        IN = 0
    }
}

/*
 * Names the four sides where a custom tick bar can be placed, numbered 0 to 3.
 */
namespace CustomControlLibrary
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Windows;

    public enum CustomTickBarPlacement
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }
}

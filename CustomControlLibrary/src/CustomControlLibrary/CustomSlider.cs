/*
 * Slider of the control board; it is a WPF Slider with the default slider look.
 */
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class CustomSlider : Slider
    {
    }
}

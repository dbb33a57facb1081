using System.Windows.Controls;

namespace veltaVik
{
    /// <summary>
    /// Content of a combo item: its label with a check mark that shows the current choice. The
    /// mark only shows; a click goes to the combo item.
    /// </summary>
    public class ComboBoxItem_wCheck : CheckBox
    {
        public ComboBoxItem_wCheck(string label)
        {
            Content = label;
            IsHitTestVisible = false;
        }
    }
}

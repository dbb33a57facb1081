using System;
using System.Windows.Controls;

namespace Shared
{
    /// <summary>
    /// Debug text view of LogManager.OutDebugString (admin mode); bAddTime puts the local time in
    /// front of a line that does not come from the LOG function.
    /// </summary>
    public class DebugLogView : UserControl
    {
        TextBox text;

        public DebugLogView()
        {
            text = new TextBox();
            text.IsReadOnly = true;
            text.TextWrapping = System.Windows.TextWrapping.NoWrap;
            text.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            text.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.Content = text;
        }

        public void UpdateUI(string str, bool bAddTime)
        {
            if (bAddTime)
                str = DateTime.Now.ToString("HH:mm:ss.fff") + "\t" + str;
            text.AppendText(str + Environment.NewLine);
            text.ScrollToEnd();
        }
    }
}

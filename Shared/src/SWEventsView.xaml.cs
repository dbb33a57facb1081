/*
 * Shows log lines in a list bound to LogEntries, which is also the DataContext. NewEvent may be
 * called off the UI thread and queues each addition on the control's dispatcher. ScrollChanged
 * keeps the view at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Shared;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;

namespace Shared
{
    public class CollapsibleLogEntry : LogEntry
    {
        public List<LogEntry> Contents { get; set; }
    }

    /// <summary>
    /// SWEventsView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SWEventsView : UserControl
    {
        private int index;
        public ObservableCollection<LogEntry> LogEntries { get; set; }

        public SWEventsView()
        {
            InitializeComponent();

            this.DataContext = LogEntries = new ObservableCollection<LogEntry>();

        }

        public void NewEvent(DateTime time, string txt, string color)
        {
            // Only an exact empty string is dropped; null text still produces an entry.
            if (txt == String.Empty) return;

            LogEntry newlog = new LogEntry()
            {
                Index = index++,
                DateTime = time,
                Message = txt,
                TextColor = color
            };

            // BeginInvoke returns before the entry is added; the addition itself runs on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Action(delegate {
                LogEntries.Add(newlog);
            }));
        }

        /// <summary>
        /// Runs on the caller's thread and leaves index unchanged, so numbering continues after a
        /// clear.
        /// </summary>
        public void ClearEvents()
        {
            LogEntries.Clear();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // if content added to LogEntry
            if (e.VerticalChange == 0)
                (sender as ScrollViewer).ScrollToBottom();
        }

    }
}

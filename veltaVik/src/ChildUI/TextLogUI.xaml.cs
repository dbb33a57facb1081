/*
 * Shows a closable window that passes timestamped, colored event lines to its embedded events
 * view.
 */
using CustomControlLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using Shared;

namespace veltaVik.ChildUI
{
    public partial class TextLogUI : GenericChildUI
    {
        public TextLogUI() : base()
        {
            InitializeComponent();                        
        }
        /// <summary>
        /// Hands the entry straight to eventsUI. This class does no buffering or filtering of its
        /// own.
        /// </summary>
        public void NewEvent(DateTime time, string txt, string color)
        {
            eventsUI.NewEvent(time, txt, color);
        }


        private void BTN_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }
}

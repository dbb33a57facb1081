/*
 * Base window of the child dialogs. Showing a child calls its ShowWnd, which by default refreshes
 * it through UpdateUI; hiding or closing it calls HideWnd. A child shown again and again (the
 * firmware manager and the log window the main window keeps) sets HideOnClose: closing it hides
 * it while the main window is up. NextOP runs what a dialog leaves to do after it has gone, when
 * DoNextOP says so.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Shared;

namespace veltaVik.ChildUI
{
    public class GenericChildUI : Window
    {
        public DeviceParams CurrDevice { get; set; }

        /// <summary>
        /// Set by a child when its NextOP has work to do after the dialog has closed.
        /// </summary>
        public bool DoNextOP { get; set; }

        public bool HideOnClose { get; set; }

        private bool bShown;

        public GenericChildUI() : this(null, null, 0)
        {
        }

        public GenericChildUI(Window owner, DeviceParams dev, ChildUIID id)
        {
            if (owner != null)
                Owner = owner;
            CurrDevice = dev;
            DoNextOP = false;
            bShown = false;

            IsVisibleChanged += GenericChildUI_IsVisibleChanged;
            Closing += GenericChildUI_Closing;
            Closed += GenericChildUI_Closed;
        }

        public string Header
        {
            get { return Title; }
            set { Title = value; }
        }

        public virtual void ShowWnd()
        {
            UpdateUI();
        }

        public virtual void HideWnd()
        {
        }

        public virtual void UpdateUI()
        {
        }

        public virtual void NextOP()
        {
        }

        public void BringToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        private void GenericChildUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && !bShown)
            {
                bShown = true;
                ShowWnd();
            }
            else if (!IsVisible && bShown)
            {
                bShown = false;
                HideWnd();
            }
        }

        private void GenericChildUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (HideOnClose && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void GenericChildUI_Closed(object sender, EventArgs e)
        {
            if (bShown)
            {
                bShown = false;
                HideWnd();
            }
        }
    }
}

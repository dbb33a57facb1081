/*
 * Holds the startup screen's progress text, manufacturer line and readiness flag. It also holds a
 * version string that the constructor builds once from the running assembly's file version. The
 * three text setters raise PropertyChanged on every assignment, and Ready raises it only on a real
 * change.
 */
using System;
using Shared;
using System.ComponentModel;
using CommonDefLibrary;

namespace veltaVik
{
    public class SplashScreenViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion//INotifyPropertyChanged Members

        /// <summary>
        /// Shows "Initializing..." until a caller assigns progress text.
        /// </summary>
        private string splashScreenText = "Initializing...";
        public string SplashScreenText
        {
            get { return this.splashScreenText; }
            set
            {
                this.splashScreenText = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SplashScreenText"));
            }
        }

        private string splashScreenVersion = "";
        public string SplashScreenVersion
        {
            get { return this.splashScreenVersion; }
            set
            {
                this.splashScreenVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SplashScreenVersion"));
            }
        }

        private string splashScreenManufacturer = "";
        public string SplashScreenManufacturer
        {
            get { return this.splashScreenManufacturer; }
            set
            {
                this.splashScreenManufacturer = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SplashScreenManufacturer"));
            }
        }

        private bool ready = false;
        public bool Ready
        {
            get 
            {   
                return ready; 
            }
            set
            {
                if (ready != value)
                {
                    ready = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Ready"));
                }
            }
        }

        /// <summary>
        /// Its action calls DoNothing, so anything bound to it executes without effect.
        /// </summary>
        public RelayCommand ToDelegateCommandThatExecuteNothing
        {
            get;
            protected set;
        }

        #region Constructor

        public SplashScreenViewModel()
        {
            this.ToDelegateCommandThatExecuteNothing = new RelayCommand(() => this.DoNothing());

            string versionString = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            var vers = new Version(versionString);

            versionString = "v" + vers.Major.ToString() + "." + vers.Minor.ToString();
            if (vers.Build > 0)
            {
                versionString += "." + vers.Build.ToString();
            }

            this.SplashScreenVersion = versionString;
        }
        #endregion

        #region Helper
        private void DoNothing()
        {
        }
        #endregion
    }
}

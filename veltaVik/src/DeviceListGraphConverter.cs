/*
 * Turns a device's address-type id into a WPF Visibility, with the converter parameter picking the
 * mode. "2" shows only SOLNEREX, "1" shows SOLNEREX and SHEDD, and any other parameter shows every
 * type except those two, which are collapsed.
 */
namespace veltaVik
{
    using System;
    using System.Windows.Data;
    using Shared;
    using CommonDefLibrary;

    public class DeviceListGraphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bRet = false;

            // A null value is hidden whatever the parameter.
            if( value == null)
                return System.Windows.Visibility.Hidden;

            int id = (int) value;
            bRet = (string)parameter == "1";

            if((string)parameter == "2")
                return id == (int) AddrType.SOLNEREX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            if (bRet == true)
            {
                return (id == (int) AddrType.SOLNEREX || 
                    id == (int)AddrType.SHEDD ) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            else
            {
                return (id == (int) AddrType.SOLNEREX ||
                        id == (int)AddrType.SHEDD) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }           
        }

        /// <summary>
        /// One-way only: converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

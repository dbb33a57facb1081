/*
   File: CustomRadButton.cs

   Implements a custom version of the Telerik radButton. 
*/

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shared;

namespace CustomControlLibrary
{
    public class CustomRadButton : Telerik.Windows.Controls.RadButton
    {
        /// <summary>
        /// Registers ImagePath with an empty-string default. WPF runs ImageSourceChanged only when
        /// the value actually changes, so the button's Content is not built until ImagePath is set
        /// to a different string.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(String), typeof(CustomRadButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        static CustomRadButton()
        {
            // Makes WPF look up the default style keyed by CustomRadButton instead of the one
            // inherited from RadButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomRadButton), new FrameworkPropertyMetadata(typeof(CustomRadButton)));
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = sender as CustomRadButton;
            // Looks the path up in the shared ImageManager singleton. If nothing is found, the
            // existing Content is left unchanged.
            ImageObj image = ImageManager.Instance.SearchImageObj(button.ImagePath, false);
            if (image != null)
            {
                image.CroppedImage(1);
                // Stretch.None shows the image at its own pixel size rather than scaling it to fit
                // the button.
                button.Content = new Image { Source = image.GetImgState(0), Stretch = Stretch.None };
            }
        }
    }
}

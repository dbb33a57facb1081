/*
 * Shows one frame of a named image from the shared image manager inside the template's "img" Image
 * element, picking the frame from State. Changing Image makes update ask the image object to crop
 * itself into NumberOfStates frames, then show the current frame. Changing State only picks a
 * frame again, with no cropping. Until OnApplyTemplate finds the "img" element, picking a frame
 * does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CustomControlLibrary
{
    public class CustomThumb : Thumb, System.ComponentModel.INotifyPropertyChanged
    {
        private Image imageControl = null;

        /// <summary>
        /// The default of -1 means no state is chosen, and any negative value shows frame 0.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(Int32),
            typeof(CustomThumb),
            new FrameworkPropertyMetadata((Int32)(-1), new PropertyChangedCallback(ImageStateChanged)));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image",
            typeof(String),
            typeof(CustomThumb),
            new FrameworkPropertyMetadata((String)"", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        /// <summary>
        /// Passed to CroppedImage as the frame count. It is only assigned here, so the zero check
        /// in update always passes.
        /// </summary>
        private UInt32 NumberOfStates = 2;

        static CustomThumb()
        {
            // Makes the control use a default style keyed to its own type, whose template is
            // expected to hold an Image named "img".
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomThumb), new FrameworkPropertyMetadata(typeof(CustomThumb)));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        #region dependency properties

        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public String Image
        {
            get { return (String)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomThumb tmg = sender as CustomThumb;
            tmg.update();
        }

        private static void ImageStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomThumb tmg = sender as CustomThumb;
            tmg.resolveCurrentImage();
        }
        #endregion dependency properties

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no Image named "img", this stays null and no image is ever
            // shown.
            imageControl = GetTemplateChild("img") as Image;

            resolveCurrentImage();
        }

        private void resolveCurrentImage()
        {
            if (imageControl == null)
                return;

            // Cleared first, so a missing image object or frame leaves the control blank instead
            // of showing the previous frame.
            imageControl.Source = null;

            Shared.ImageObj imageSource = Shared.ImageManager.Instance.SearchImageObj(Image, false);
            if (imageSource != null)
            {
                System.Windows.Media.ImageSource img = null;
                // For example, State 1 gives GetImgState(1), and State -1 gives GetImgState(0).
                if (State >= 0)
                    img = imageSource.GetImgState((UInt32)State);
                else
                    img = imageSource.GetImgState(0);

                if (img != null)
                    imageControl.Source = img;
            }
        }

        private void update()
        {
            // A blank name skips cropping, but the call below still clears the shown image.
            if (!String.IsNullOrWhiteSpace(Image))
            {
                try
                {
                    if (NumberOfStates != 0)
                    {
                        Shared.ImageObj imageSource = Shared.ImageManager.Instance.SearchImageObj(Image, false);
                        if (imageSource != null)
                            imageSource.CroppedImage(NumberOfStates);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the lookup or the crop are logged by message only. The image is
                    // still resolved afterwards.
                    Shared.LogManager.Instance?.OutDebugString(ex.Message, false);
                }
            }

            resolveCurrentImage();
        }
    }
}

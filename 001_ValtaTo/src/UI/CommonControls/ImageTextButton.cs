/*
 * Extends the WPF Button with an ImageSource dependency property, so styles, bindings and
 * templates can set an image alongside the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Button control that provides support for an image within the button.
    /// </summary>
    public sealed class ImageTextButton : Button
    {
        public ImageTextButton()
        {
        }

        public ImageSource ImageSource
        {
            // WPF bindings and XAML go straight to the registered property, so logic added in this
            // wrapper would be skipped.
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Unset buttons report null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageTextButton), new UIPropertyMetadata(null));
    }
}

using System.Linq;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using ValtaTo.Interfaces;
using System;

namespace ValtaTo.UI
{
// ********************************************************************************
// WindowBackgroundToShootIconConverter
// ********************************************************************************
    public sealed class WindowBackgroundToShootIconConverter : IValueConverter
    {
        /// <summary>
        /// Backgrounds whose perceived brightness (0 to 255) falls below this value get the
        /// "ShootDark" image. Values of 125 and above get "ShootLight".
        /// </summary>
        private const int DARK_COLOR_BOUNDARIES_FOR_DARK_SHOOT = 125;

        #region Constructor
        public WindowBackgroundToShootIconConverter()
        {
        }
        #endregion

        /// <summary>
        /// Expects a SolidColorBrush, and any other brush type throws InvalidCastException at the
        /// cast. A null value yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (null == value)
                return null;

            // The dictionary is built and loaded from the pack URI on every call. Both keys must
            // resolve to Image elements, or .Source is read from null.
            ResourceDictionary resourceDictionary = new System.Windows.ResourceDictionary();
            resourceDictionary.Source = new Uri("/ValtaTo;component/ResourceDictionary.xaml", UriKind.RelativeOrAbsolute);

            // If it's a "LIGHT" color THEN use "dark" else use "light"
            if (GetPerceivedBrightness(((SolidColorBrush)value).Color) < DARK_COLOR_BOUNDARIES_FOR_DARK_SHOOT)
                return (resourceDictionary["ShootDark"] as Image).Source;
            
            return (resourceDictionary["ShootLight"] as Image).Source;

        }

        /// <summary>
        /// One-way converter, so binding back to the source always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }



        /// <summary>
        /// Weighted root of the squared channels. The weights sum to 1, so results run from 0
        /// (black) to 255 (white), and alpha is ignored. Pure red gives sqrt(255² x 0.241), about
        /// 125.2, which becomes 125 and lands on the "ShootLight" side. Pure blue gives about 66
        /// and pure green about 211.
        /// </summary>
        private static int GetPerceivedBrightness(System.Windows.Media.Color c)
        {            
            // The int cast truncates, so 124.9 counts as 124.
            return (int)Math.Sqrt(c.R * c.R * .241 + c.G * c.G * .691 + c.B * c.B * .068);
        }

    }

// ********************************************************************************
// CountStringsToVisibilityConverter
// ********************************************************************************
    public sealed class CountStringsToVisibilityConverter : IValueConverter
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CountStringsToVisibilityConverter()
        {
        }
        #endregion

        #region IValueConverter Members
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value">Generally a >0 string count.</param>
        /// <param name="targetType">If a converter is used to bind BACK from target to source, the TargetType parameter specifies the type of object that the converter must convert the value to. For example, the Mode property for the ValueConverter value above is TwoWay. If, instead, the value specified Mode="OneTime" or Mode="OneWay", TargetType would have no usage since the source property is not updated.</param>
        /// <param name="parameter">An optional parameter to be passed to the converter. Used to test >0 versus inversion of the check.  IE: Hidden if var > 0.</param>
        /// <param name="culture">The culture information to be used in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Determine whether or not the string count is zero and return total Visible or Collapsed.
            bool hideWhenZero = false;
            // Any value that is not an ObservableCollection<string> counts as empty, including
            // null or another collection type.
            if (value is ObservableCollection<string>)
            {
                // Despite its name, true here means Visible, so a non-empty collection shows the
                // element.
                hideWhenZero = (((ObservableCollection<string>)value).Count > 0);
            }

            // Check for parameter for inversion.  I.E: Visible when = 0
            if (parameter != null)
            {
                // The parameter must be the string "True" or "False", case-insensitive, with
                // surrounding spaces allowed. Any other string throws FormatException, and a
                // non-string parameter throws InvalidCastException. "False" leaves the result
                // unchanged.
                if (Boolean.Parse((string)parameter))
                    hideWhenZero = !hideWhenZero;
            }

            // Collapsed rather than Hidden, so the element gives up its layout space.
            if (hideWhenZero)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value">Visibility</param>
        /// <param name="targetType">The target string count. In this case VHB is not supported</param>
        /// <param name="parameter">An optional parameter to be passed to the converter.</param>
        /// <param name="culture">The culture used in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
        #endregion
    }

// ********************************************************************************
// CountBusinessObjectsToVisibilityConverter
// ********************************************************************************
    public sealed class CountBusinessObjectsToVisibilityConverter : IValueConverter
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CountBusinessObjectsToVisibilityConverter()
        {
        }
        #endregion

        #region IValueConverter Members
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value">Generally a >0 string count.</param>
        /// <param name="targetType">If a converter is used to bind BACK from target to source, the TargetType parameter specifies the type of object that the converter must convert the value to. For example, the Mode property for the ValueConverter value above is TwoWay. If, instead, the value specified Mode="OneTime" or Mode="OneWay", TargetType would have no usage since the source property is not updated.</param>
        /// <param name="parameter">An optional parameter to be passed to the converter. Used to test >0 versus inversion of the check.  IE: Hidden if var > 0.</param>
        /// <param name="culture">The culture information to be used in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Determine whether or not the string count is zero and return total Visible or Collapsed.
            bool hideWhenZero = false;
            // Same rules as the string version, but only ObservableCollection<IBusinessObject> is
            // counted. A collection declared with a derived element type does not match and counts
            // as empty.
            if (value is ObservableCollection<IBusinessObject>)
            {
                hideWhenZero = (((ObservableCollection<IBusinessObject>)value).Count > 0);
            }

            // Check for parameter for inversion.  I.E: Visible when = 0
            if (parameter != null)
            {
                // Same parameter rules: only "True" or "False" strings parse, and "True" inverts
                // the result.
                if (Boolean.Parse((string)parameter))
                    hideWhenZero = !hideWhenZero;
            }

            if (hideWhenZero)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value">Visibility</param>
        /// <param name="targetType">The target string count. In this case VHB is not supported</param>
        /// <param name="parameter">An optional parameter to be passed to the converter.</param>
        /// <param name="culture">The culture used in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
        #endregion
    }

// ********************************************************************************
// BooleanAndConverter
// ********************************************************************************
    // Summary:
    //     Represents a mulitvalue object converter that operates when a binding has multiple
    //     data sources.
    public sealed class BooleanAndConverter : IMultiValueConverter
    {
        // Summary:
        //     Initializes a new instance of the ValtaTo.BooleanAndConverter class.
        public BooleanAndConverter() { }

        /// <summary>
        /// Converts a collection of boolean binding source values into a single boolean
        /// value.
        /// </summary>
        /// <param name="values">An array of values generated by the binding sources.</param>
        /// <param name="targetType">The data type of the values property that this converter is being applied to. This is usually a Boolean value.</param>
        /// <param name="parameter">A parameter to include in the conversion.</param>
        /// <param name="culture">The culture the converter is operating in.</param>
        /// <returns>If all source values are true, return true, else return false.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object value in values)
            {
                // Entries that are not bool are skipped rather than treated as false, such as null
                // or DependencyProperty.UnsetValue while a binding is unresolved.
                if (value is bool)
                {
                    if (!(bool)value)
                        return false;
                }
            }

            // An empty array, or one holding no bool entries, yields true.
            return true;
        }
        /// <summary>
        /// Converts a collection of boolean values back into individual binding target values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">A parameter to include in the conversion.</param>
        /// <param name="culture">The culture the converter is operating in.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
        }
    }

}

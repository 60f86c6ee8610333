/*
 * Reports whether code runs inside a XAML designer, by reading the default metadata value of WPF's
 * design-mode property for DependencyObject.
 */
using System.ComponentModel;
using System.Windows;

namespace Norvomex.Helper
{
    public class AppEnvironment
    {
        public static bool IsInDesignMode
        {
            get
            {
                return (bool)DesignerProperties
                   .IsInDesignModeProperty
                   .GetMetadata(typeof
                      (DependencyObject))
                   .DefaultValue;
            }
        }
    }
}

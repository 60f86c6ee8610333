/*
 * Searches a WPF visual tree depth-first for the first descendant of type T whose runtime type
 * name equals the given name. It returns null when nothing matches or any error occurs during the
 * walk.
 */
using System.Windows;
using System.Windows.Media;

namespace Norvomex.Helper
{
    public class CoreVisualTreeHelper
    {
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);

                    // The match uses the element's class name, not its x:Name. A null or empty
                    // name accepts the first descendant of type T.
                    string controlName = child.GetType().Name;
                    if (string.IsNullOrEmpty(name) || controlName == name)
                    {
                        if (child is T)
                        {
                            return child as T;
                        }
                    }
                    var result = FindVisualChildByName<T>(child, name);
                    if (result != null)
                        return result;
                }
                return default(T);
            }
            catch
            {
                return default(T);
            }
        }


    }
}

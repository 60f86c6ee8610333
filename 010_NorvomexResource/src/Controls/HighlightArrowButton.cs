using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// A small arrow button that lights up under the mouse (expand/collapse switchers). Its
    /// template is in Themes/Generic.xaml.
    /// </summary>
    public class HighlightArrowButton : Button
    {
        static HighlightArrowButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightArrowButton), new FrameworkPropertyMetadata(typeof(HighlightArrowButton)));
        }
    }
}

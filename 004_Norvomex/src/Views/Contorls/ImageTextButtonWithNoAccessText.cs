/*
 * An ImageTextButton variant whose default style is keyed to its own type, giving it a separate
 * style.
 */
using System.Windows;

namespace Norvomex.Views.Contorls
{
    public class ImageTextButtonWithNoAccessText : ImageTextButton
    {
        public ImageTextButtonWithNoAccessText()
        {
            this.DefaultStyleKey = typeof(ImageTextButtonWithNoAccessText);
        }
    }
}

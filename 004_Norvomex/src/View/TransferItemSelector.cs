/*
 * Picks the row template for a transfer list entry. An ItemInfo with ShareType Send gets
 * SendTemplate and one with Receive gets ReceiveTemplate. Any other item or share type falls
 * through to the base selector.
 */
using System.Windows.Controls;
using Norvomex.Model;
using System.Windows;

namespace Norvomex.View
{
    public class TransferItemSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var itemInfo = item as ItemInfo;
            if (itemInfo != null)
            {
                switch(itemInfo.ShareType)
                {
                    case Foundation.Core.CoreShareType.Send:
                        return this.SendTemplate;
                    case Foundation.Core.CoreShareType.Receive:
                        return this.ReceiveTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// If a template is left unset, the matching items get a null template.
        /// </summary>
        public DataTemplate SendTemplate { get; set; }

        public DataTemplate ReceiveTemplate { get; set; }
    }
}

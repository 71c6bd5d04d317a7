/*
 * Chooses a template for each list item: the skeleton placeholder while the item's IsShowSkeleton
 * flag is set, otherwise the normal template.
 */
using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;

namespace Tortabex.Template
{
    public class HistoryItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate SkeletonTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is cast with as, so this relies on every item being a ListItemModel.
            if ((item as ListItemModel).IsShowSkeleton)
            {
                return SkeletonTemplate;
            }
            return DefaultTemplate;
        }
    }
}

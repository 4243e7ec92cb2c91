/*
 * Builds a display ProductCell from a ProductItem, copying id, sort index, name and colours, while
 * tray counts and the up-arrow flag come from the caller and default to 0, 0 and false.
 */
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;

namespace Brarovo.Front.Api.IxleMex.Domain.Extensions
{
    public static class ProductItemExtensions
    {
        public static ProductCell ToProductCell(this ProductItem productItem, int itemsPerTray = 0, int numberOfTrays = 0, bool showUpArrow = false)
        {
            return new ProductCell
            {
                ProductId = productItem.ProductId,
                SortIndex = productItem.SortIndex,
                Name = productItem.Name,
                ItemsPerTray = itemsPerTray,
                NumberOfTrays = numberOfTrays,
                TextColor = productItem.TextColor,
                BgColor = productItem.BgColor,
                ShowUpArrow = showUpArrow
            };
        }
    }
}

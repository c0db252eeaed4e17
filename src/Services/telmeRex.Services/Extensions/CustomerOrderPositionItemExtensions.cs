/*
 * Extension that pairs customer-side position items with stored order positions by dish id.
 */
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class CustomerOrderPositionItemExtensions
    {
        /// <summary>
        /// This is an inner join: items without a matching position are dropped. Duplicate dish ids
        /// yield one result per pair. Only Title comes from the item.
        /// </summary>
        public static IEnumerable<CustomerOrderPositionItem> JoinWithPositions(this IEnumerable<CustomerOrderPositionItem> items, ICollection<OrderPosition> positions)
            => items.Join(positions, di => di.DishId, op => op.DishId, (di, op) => new CustomerOrderPositionItem
            {
                Id = op.Id,
                DishId = op.DishId,
                Count = op.Count,
                Price = op.Price,
                Title = di.Title
            });
    }
}

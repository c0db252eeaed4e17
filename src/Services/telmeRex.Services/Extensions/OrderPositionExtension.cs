/*
 * Maps an order position entity to the shared position DTO. The title comes either from the
 * position's Dish navigation or from a string supplied by the caller.
 */
using telmeRex.Models.Order.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class OrderPositionExtension
    {
        public static PositionDto ConvertToPositionDto(this OrderPosition position)
        {
            // Reads position.Dish.Title, so Dish must be loaded. It delegates to the second
            // overload so that both share one field mapping.
            return position.ConvertToPositionDto(position.Dish.Title);
        }
        
        public static PositionDto ConvertToPositionDto(this OrderPosition position, string dishTitle)
        {
            return new PositionDto
            {
                Id = position.Id,
                DishId = position.DishId,
                Title = dishTitle,
                Price = position.Price,
                Count = position.Count,
                CreatedAt = position.CreatedAt,
                UpdatedAt = position.UpdatedAt,
                IsDeleted = position.IsDeleted
            };
        }
    }
}

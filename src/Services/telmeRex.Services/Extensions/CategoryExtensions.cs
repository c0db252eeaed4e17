/*
 * Extension that builds the restaurant-facing category DTO from a category entity by copying each
 * field one to one, including the menu id, schedule and sort order.
 */
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class CategoryExtensions
    {
        public static RestaurantCategoryDto ConvertToCategoryDto(this Category category)
        {
            // Nothing is filtered here, so a category marked deleted still yields a DTO with
            // IsDeleted set.
            return new RestaurantCategoryDto
            {
                Id = category.Id,
                MenuId = category.MenuId,
                Title = category.Title,
                Description = category.Description,
                Code = category.Code,
                Sort = category.Sort,
                Schedule = category.Schedule,
                CreatedAt = category.CreatedAt,
                UpdatedAt = category.UpdatedAt,
                IsDeleted = category.IsDeleted
            };
        }
    }
}

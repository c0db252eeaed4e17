/*
 * Extension that maps a brand database entity to the admin brand DTO by copying its id, title and
 * creation timestamp into a new object.
 */
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class BrandExtensions
    {
        public static AdminBrandDto ConvertToBrandDto(this Brand brand)
        {
            return new AdminBrandDto
            {
                Id = brand.Id,
                Title = brand.Title,
                CreatedAt = brand.CreatedAt
            };
        }
    }
}

/*
 * Converts legacy menu, category, dish, dish-category and parameter records into the current
 * entities one record at a time, copying fields across and stamping new timestamps.
 */
using telmeRex.Models.Legacy;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class LegacyMapper
{
    public static Menu MapToMenu(LegacyMenu entity)
    {
        // CreatedAt and UpdatedAt each read DateTime.UtcNow separately, so they can differ
        // slightly, and neither is taken from the legacy entity.
        return new Menu
        {
            Id = entity.Id,
            RestaurantId = entity.RestaurantId,
            Title = entity.Title,
            IsActive = entity.IsActive,
            DateFrom = entity.DateFrom,
            DateTo = entity.DateTo,
            IsDeleted = entity.IsDeleted,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
    }

    public static Category MapToCategory(LegacyCategory entity)
    {
        return new Category
        {
            Id = entity.Id,
            MenuId = entity.MenuId,
            Title = entity.Title,
            Description = entity.Description,
            Code = entity.Code,
            Sort = entity.Sort,
            IsDeleted = entity.IsDeleted,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Categories, parameters and additions stay empty here; links and parameters come from the two
    /// mappers below.
    /// </summary>
    public static Dish MapToDish(LegacyDish entity)
    {
        return new Dish
        {
            Id = entity.Id,
            Title = entity.Title,
            Description = entity.Description,
            Price = entity.Price,
            Image = entity.Image,
            IsAddition = entity.IsAddition,
            IsHidden = entity.IsHidden,
            IsDeleted = entity.IsDeleted,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
    }

    public static DishCategory MapToDishCategory(LegacyDishCategory entity)
    {
        return new DishCategory { DishId = entity.DishId, CategoryId = entity.CategoryId };
    }

    public static IEnumerable<DishParam> MapToDishParams(LegacyDishParams entity)
    {
        // Each tuple pairs a fixed display title with one legacy field: Weight, Proteins, Fats,
        // Carbohydrates or Kcal.
        var values = new[]
        {
            ("Вес/Объем", entity.Weight),
            ("Белки", entity.Proteins),
            ("Жиры", entity.Fats),
            ("Углеводы", entity.Carbohydrates),
            ("Ккал", entity.Kcal)
        };

        // Null or blank values are dropped and the rest are trimmed, so Weight " 250 " with an
        // empty Fats gives one param valued 250. The result is lazy: each enumeration builds new
        // DishParam objects.
        return values.Where(x => !string.IsNullOrWhiteSpace(x.Item2))
            .Select(x => new DishParam { DishId = entity.DishId, Title = x.Item1, Value = x.Item2.Trim() });
    }
}

/*
 * Menu data for a migration request, sent as flat lists joined by Guid ids. Categories point at a
 * menu through MenuId, dish categories link dishes to categories, and dish params hang off a dish
 * id with nutrition values as strings. Dishes carry no menu id, so they reach a menu only through
 * their categories. Each list starts empty on a new instance.
 */
namespace telmeRex.Models.Legacy;

public class MigrateRequest
{
    public MenuMigration MenuMigration { get; set; }
}

public class MenuMigration
{
    public List<LegacyMenu> Menus { get; set; } = [];
    public List<LegacyCategory> Categories { get; set; } = [];
    public List<LegacyDish> Dishes { get; set; } = [];
    public List<LegacyDishCategory> DishCategories { get; set; } = [];
    public List<LegacyDishParams> DishParams { get; set; } = [];
}

public class LegacyMenu
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public bool IsDeleted { get; set; }
}

public class LegacyCategory
{
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int Sort { get; set; }
    public bool IsDeleted { get; set; }
}

public class LegacyDish
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public bool IsDeleted { get; set; }
}

/// <summary>
/// A many-to-many link with one row per dish and category pair.
/// </summary>
public class LegacyDishCategory
{
    public Guid DishId { get; set; }
    public Guid CategoryId { get; set; }
}

public class LegacyDishParams
{
    public Guid DishId { get; set; }
    public string Weight { get; set; }
    public string Proteins { get; set; }
    public string Fats { get; set; }
    public string Carbohydrates { get; set; }
    public string Kcal { get; set; }
}

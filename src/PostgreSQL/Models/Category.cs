/*
 * Stores a menu category with its sort order, code, timestamps and optional weekly time windows.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Category
{
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public Menu Menu { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int Sort { get; set; }
    /// <summary>
    /// Schedule has no initializer and may be null, which IsAvailableAt treats as always open;
    /// CategorySchedule has no id of its own.
    /// </summary>
    public List<CategorySchedule> Schedule { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class CategorySchedule
{
    public int[] Days { get; set; } = [];
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
}

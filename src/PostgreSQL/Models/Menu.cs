/*
 * Stores a restaurant menu with a date span whose end may be null, active and deleted flags,
 * timestamps and its categories.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Menu
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public List<Category> Categories { get; set; } = [];
}

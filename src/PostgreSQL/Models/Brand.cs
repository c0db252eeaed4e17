/*
 * Stores a brand with its title, deleted flag, creation time and list of restaurants.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Brand
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; }
    public List<Restaurant> Restaurants { get; set; } = [];
}

/*
 * Stores a manager tied to a user id and username, with a role and links to restaurants.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

/// <summary>
/// Manager is the only role and has the value 0, the default.
/// </summary>
public enum ManagerRole
{
    Manager
}

public class Manager
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string Username { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public ManagerRole Role { get; set; }
    public List<ManagerRestaurant> ManagerRestaurants { get; set; } = [];
}

public class ManagerRestaurant
{
    public Guid ManagerId { get; set; }
    public Manager Manager { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
}

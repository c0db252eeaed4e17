/*
 * Carries one allowed restaurant's id, name and address.
 */
namespace telmeRex.MSSQL.Dtos.Restaurants;

public class AllowedRestaurant
{
    public int Id { get; set; }
    public string RestaurantName { get; set; }
    public string RestaurantAddress { get; set; }
}

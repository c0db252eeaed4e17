/*
 * An order as a restaurant sees it, with customer id, phone and the status stored as a byte.
 */
namespace telmeRex.Models.Order.Restaurant;

public class RestaurantOrderDto
{
    public Guid Id { get; set; }
    public Guid GroupId { get; set; }
    public Guid CustomerId { get; set; }
    public string Phone { get; set; }
    public byte Status { get; set; }
    public DateTime Date { get; set; }
    public string Address { get; set; }
    public string Comment { get; set; }
}

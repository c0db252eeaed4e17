/*
 * Admin manager shapes: a list item with role names, update fields with restaurant ids that start
 * empty, a create model adding the user id, and a filter by brand or restaurant defaulting to page
 * 1 of 20.
 */
namespace telmeRex.Models.Manager.Admin;

public class AdminManagerDto
{
    public Guid Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string[] Roles { get; set; }
}

public class AdminManagerUpdateModel
{
    public string Username { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public IEnumerable<Guid> Restaurants { get; set; } = [];
}

public class AdminManagerCreateModel : AdminManagerUpdateModel
{
    public Guid UserId { get; set; }
}

public class AdminManagerPageFilter
{
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public Guid? BrandId { get; set; }
    public Guid? RestaurantId { get; set; }
}

/*
 * Models the chain from an Alfa order to transactions. An order has one bundle link, a bundle has
 * cart-item links, and each cart item points at one Transaction. The link from order to bundle is
 * one-to-one and is configured in CoreDbContext.
 */
namespace telmeRex.MSSQL.Models;

public class AlfaOrder
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    /// <summary>
    /// The amount is a whole-number long, not a decimal.
    /// </summary>
    public long AmountKop { get; set; }
    public bool IsPaid { get; set; }
    public DateTime CreatedUtc { get; set; }
    public AlfaOrder_Bundle AlfaOrder_Bundle { get; set; }
}

public class AlfaOrder_Bundle
{
    public int Id { get; set; }
    public int AlfaOrderId { get; set; }
    public int AlfaBundleId { get; set; }
    public AlfaBundle AlfaBundle { get; set; }
}

public class AlfaBundle
{
    public int Id { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new bundle can be filled without a null check.
    /// </summary>
    public ICollection<AlfaBundle_CartItem> AlfaBundle_CartItem { get; set; } = new List<AlfaBundle_CartItem>();
}

public class AlfaBundle_CartItem
{
    public int Id { get; set; }
    public int AlfaBundleId { get; set; }
    public int AlfaCartItemId { get; set; }
    public AlfaCartItem AlfaCartItem { get; set; }
}

public class AlfaCartItem
{
    public int Id { get; set; }
    public long TransactionId { get; set; }
    public Transaction Transaction { get; set; }
}

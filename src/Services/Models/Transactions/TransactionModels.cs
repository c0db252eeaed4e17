/*
 * Shapes for a staff member's transaction history. A paged list holds transactions, each with
 * catering point details, the sum split into compensation, surcharge and purse parts, and the
 * ordered items. There are also a filter by date range or month and a totals summary.
 */
namespace telmeRex.Services.Models.Transactions;

public class TransactionsListModel
{
    public int Total { get; set; }
    public int Page { get; set; }
    public IEnumerable<TransactionModel> Items { get; set; }
}

public class TransactionModel
{
    public long Id { get; set; }
    public string DateTimeUtc { get; set; }
    public string DateCreatedUtc { get; set; }
    public byte Type { get; set; }
    public int? CateringPointId { get; set; }
    public string CateringPointName { get; set; }
    public string CateringPointAddress { get; set; }
    public string CateringPointLogo { get; set; }
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal SurchargeSum { get; set; }
    public decimal PurseSum { get; set; }
    public bool IsPurseSumPaid { get; set; }
    public List<OrderStaffItemModel> OrderItems { get; set; }
}

public class OrderStaffItemModel
{
    public string Name { get; set; }
    public int Count { get; set; }
    public decimal Price { get; set; }
}

/// <summary>
/// From is required while To and Month are nullable; nothing here decides which applies when both
/// Month and a range are given.
/// </summary>
public class TotalOperationsFilter
{
    public DateTime From { get; set; }
    public DateTime? To { get; set; }
    public DateTime? Month { get; set; }
}

public class TransactionTotalModel
{
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal BankCardSum { get; set; }
    public int OperationsTotalCount { get; set; }
}

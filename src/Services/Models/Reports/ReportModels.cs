/*
 * Shapes for three reports. The delivery orders report has a count and orders with their dish
 * lines. The spending report has totals and per-date rows split into compensation and
 * personal-limit parts. The charge rows are listed per date. Dates and times travel as
 * preformatted strings.
 */
namespace telmeRex.Services.Models.Reports;

public class DeliveryOrdersReportModel
{
    /// <summary>
    /// Set separately from Orders; nothing here derives it from, or keeps it equal to, the number
    /// of orders.
    /// </summary>
    public int Count { get; set; }
    public IEnumerable<DeliveryOrderOrderItemModel> Orders { get; set; }
}

public class DeliveryOrderOrderItemModel
{
    public int OrderId { get; set; }
    public int? RestaurantId { get; set; }
    public string RestaurantName { get; set; }
    public string CreatedAtDate { get; set; }
    public string CreatedAtTime { get; set; }
    public string UserPhone { get; set; }
    public IEnumerable<DeliveryOrderDishItemModel> Items { get; set; }
}

public class DeliveryOrderDishItemModel
{
    public string Name { get; set; }
    /// <summary>
    /// Decimal, unlike the int Count of OrderDetailsItemModel, so fractional quantities fit.
    /// </summary>
    public decimal Count { get; set; }
    public decimal Price { get; set; }
}

public class SpendingReportModel
{
    public decimal TotalSum { get; set; }
    public decimal TotalCompensationSpentSum { get; set; }
    public decimal TotalPersonalLimitSpentSum { get; set; }
    public IEnumerable<SpendingReportItemModel> Items { get; set; }
}

public class SpendingReportItemModel
{
    public string Date { get; set; }
    public decimal CompensationSpentSum { get; set; }
    public decimal PersonalLimitSpentSum { get; set; }
    public int? RestaurantId { get; set; }
    public string RestaurantName { get; set; }
}

public class ChargeReportItemModel
{
    public string Date { get; set; }
    public decimal CompensationChargedSum { get; set; }
    public decimal OrganizationLimitChargedSum { get; set; }
    public decimal ResetAccumulatedCompensationSum { get; set; }
}

/*
 * Filter and paging input for listing customer operations, defaulting to page 1 with 20 items. The
 * From and To bounds are optional.
 */
using telmeRex.Services.Models.Reports.Operations;

namespace telmeRex.Services.Models.Customer;

public class CustomerOperationFilter
{
    public DateTime? FromLocal { get; set; }
    public DateTime? ToLocal { get; set; }
    public CateringPointType[] CateringPointTypes { get; set; }
    public string SearchString { get; set; }
    public int Page { get; set; } = 1;
    public int Limit { get; set; } = 20;
}

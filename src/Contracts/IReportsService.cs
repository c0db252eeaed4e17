/*
 * Declares report queries keyed by user name, covering delivery orders, spending, charges and
 * operations, with operation queries returning totals, pages or single-record details.
 */
using telmeRex.MSSQL.Helpers;
using telmeRex.Services.Models.Customer;
using telmeRex.Services.Models.Reports;
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.Services.Models.Transactions;

namespace telmeRex.Services.Contracts;

public interface IReportsService
{
    /// <summary>
    /// Catering point ids arrive as one string, and both ends of the date range are in UTC.
    /// </summary>
    DeliveryOrdersReportModel GetDeliveryOrderReport(string userName, string userRole, string cateringPointIds, DateTime dateFromUtc, DateTime dateToUtc);

    SpendingReportModel GetSpendingReport(string userName);

    IEnumerable<ChargeReportItemModel> GetChargesReport(string userName);

    Task<TransactionTotalModel> GetTotalOperations(string userName, TotalOperationsFilter filter);

    /// <summary>
    /// Returns a PagedList of operations that match the customer filter, not the full set.
    /// </summary>
    Task<PagedList<OperationsReportItemModel>> SelectOperationsAsync(string userName, CustomerOperationFilter filter);
    
    /// <summary>
    /// Looks up details for one operation by its integer id on behalf of the named user.
    /// </summary>
    Task<OperationDetailsModel> FindOperationDetails(string userName, int operationId);
}

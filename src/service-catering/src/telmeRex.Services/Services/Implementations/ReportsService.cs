/*
 * Builds report models for a signed-in user: delivery orders in a period, the current month's
 * spending and charges for the user's staff record, operation totals, a paged operation list and
 * the details of one operation. Each method resolves the caller by user name, turns the requested
 * dates into a UTC window, queries one or more repositories and maps the rows into service models.
 * The operation list and details also fetch cancellation transactions and Alfa order debts, and
 * hand them with the rows to OperationsReportBuilder to produce the result. Between calls the
 * class holds only the injected repositories and the settings from the base class.
 */
#nullable enable

using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Contracts;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Customer;
using telmeRex.Services.Models.Reports;
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.Services.Models.Transactions;
using telmeRex.Utils;
using telmeRex.Utils.EnumExtensions;
using Newtonsoft.Json;
using System.Linq.Expressions;
using OperationsReportBuilder = telmeRex.Services.OperationsReport.OperationsReportBuilder;
using CateringPointTypeConverter = telmeRex.Services.OperationsReport.CateringPointTypeConverter;
using telmeRex.Shared.Enums;
using telmeRex.MSSQL;
using telmeRex.MSSQL.Helpers;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;
using Microsoft.EntityFrameworkCore;

namespace telmeRex.Services;

public class ReportsService : Service, IReportsService
{
    private readonly JoinOrderStaffRepository _joinOrderStaffRepository;
    private readonly TransactionRepository _transactionRepository;
    private readonly StaffRepository _staffRepository;
    private readonly UserRepository _userRepository;
    private readonly ReportRepository _reportRepository;
    private readonly IAlfaRepository _alfaRepository;

    public ReportsService(
        IServiceSettings serviceSettings,
        JoinOrderStaffRepository joinOrderStaffRepository,
        TransactionRepository transactionRepository,
        StaffRepository staffRepository,
        UserRepository userRepository,
        ReportRepository reportRepository,
        IAlfaRepository alfaRepository) : base(serviceSettings)
    {
        _joinOrderStaffRepository = joinOrderStaffRepository;
        _transactionRepository = transactionRepository;
        _staffRepository = staffRepository;
        _userRepository = userRepository;
        _reportRepository = reportRepository;
        _alfaRepository = alfaRepository;
    }

    public DeliveryOrdersReportModel GetDeliveryOrderReport(string userName, string userRole, string? cateringPointIds,
        DateTime dateFromUtc, DateTime dateToUtc)
    {
        // The total count comes back through the out parameter and is not derived from the
        // returned rows, so Count is whatever the repository reports.
        var orders = _joinOrderStaffRepository.GetJoinDeliveryOrdersInPeriod(userName, userRole, dateFromUtc,
            dateToUtc, cateringPointIds, out var ordersCount);

        // Orders is a deferred Select, so each row's Dishes JSON is deserialised when the result
        // is enumerated. A restaurant with a legal entity shows as "Name (Entity)". Creation time
        // is converted to the server's local zone before it is split into date and time strings.
        return new DeliveryOrdersReportModel
        {
            Count = ordersCount,
            Orders = orders.Select(o => new DeliveryOrderOrderItemModel
            {
                OrderId = o.OrderId,
                RestaurantId = o.RestaurantId,
                RestaurantName = string.IsNullOrEmpty(o.RestaurantLegalEntity) ? o.RestaurantName : $"{o.RestaurantName} ({o.RestaurantLegalEntity})",
                CreatedAtDate = o.CreatedUtc.ToLocalTime().ToString("yyyy-MM-dd"),
                CreatedAtTime = o.CreatedUtc.ToLocalTime().ToString("HH:mm:ss"),
                UserPhone = o.CustomerPhone,
                Items = JsonConvert.DeserializeObject<IEnumerable<DeliveryOrderDishItemModel>>(o.Dishes)
            })
        };
    }

    public SpendingReportModel GetSpendingReport(string userName)
    {
        var user = _userRepository.GetUserByName(userName);
        // A soft-deleted staff record is rejected in the same way as a missing one.
        if (user.Staff == null || user.Staff.IsDeleted)
        {
            throw new UserNullParameterException($"No staff for user <{userName}>");
        }

        var now = DateTime.UtcNow;
        // The window runs from midnight on the first day of the current UTC month up to now. For
        // example, at 10:00 UTC on the 15th it covers the 1st at 00:00 to the 15th at 10:00.
        var monthStartDate = new DateTime(now.Year, now.Month, 1);

        // Include loads CateringPoint so that its Name can be read below. ToArray runs the query
        // once, so the totals and the items come from the same rows.
        var transactions = _transactionRepository.GetTransactionsInPeriod(user.Staff.Id, monthStartDate, now)
            .Include(x => x.CateringPoint)
            .ToArray();

        var allSum = transactions.Sum(t => t.Sum);
        var allPurseSum = transactions.Sum(t => t.PurseSum);
        // Compensation is whatever the purse did not cover. For example, a Sum of 500 with a
        // PurseSum of 200 gives 300.
        var allCompensationSum = allSum - allPurseSum;

        // SpecifyKind marks the stored time as UTC, so the zzz part of the format writes +00:00
        // instead of treating the value as local time.
        return new SpendingReportModel
        {
            TotalSum = allSum,
            TotalCompensationSpentSum = allCompensationSum,
            TotalPersonalLimitSpentSum = allPurseSum,
            Items = transactions.Select(t => new SpendingReportItemModel
            {
                Date = DateTime.SpecifyKind(t.DateTimeUtc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                CompensationSpentSum = t.Sum - t.PurseSum,
                PersonalLimitSpentSum = t.PurseSum,
                RestaurantId = t.CateringPointId,
                RestaurantName = t.CateringPoint.Name
            })
        };
    }

    public IEnumerable<ChargeReportItemModel> GetChargesReport(string userName)
    {
        var user = _userRepository.GetUserByName(userName);
        if (user.Staff == null || user.Staff.IsDeleted)
        {
            throw new UserNullParameterException($"No staff for user <{userName}>");
        }

        var now = DateTime.UtcNow;
        var monthStartDate = new DateTime(now.Year, now.Month, 1);

        // Uses the same month-to-now window as the spending report, built from the staff id rather
        // than the user.
        var charges = _staffRepository.GetChargesReport(user.Staff.Id, monthStartDate, now);

        return charges.Select(c => new ChargeReportItemModel
        {
            Date = DateTime.SpecifyKind(c.DateTimeUtc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
            CompensationChargedSum = c.CompensationSum,
            OrganizationLimitChargedSum = c.OrganizationLimitSum,
            ResetAccumulatedCompensationSum = c.ResetAccumulatedCompensationSum
        });
    }

    public async Task<TransactionTotalModel?> GetTotalOperations(string userName, TotalOperationsFilter filter)
    {
        var staff = _staffRepository.GetStaffByUserName(userName, true);
        DateTime fromUtc;
        DateTime toUtc;
        int totalCount;

        // With an explicit To, the window covers From through To in the staff member's time zone.
        // Without one, it covers the month that contains Month, or From if Month is null.
        if (filter.To != null) {
            fromUtc = staff.ToUtc(filter.From.Date);
            // For example, From on the 3rd and To on the 5th gives local midnight on the 3rd up to
            // local midnight on the 6th, both converted to UTC.
            toUtc =  staff.ToUtc(filter.To.Value.Date.AddDays(1)); // end day is next day zerotime in staff timezone
        } else {
            var periodByType = CalculatedPeriod.GetPeriodByType(filter.Month ?? filter.From, PeriodType.Month);
            fromUtc = staff.ToUtc(periodByType.Start);
            toUtc = staff.ToUtc(periodByType.End.AddDays(1)); // end day is next day zerotime in staff timezone
        }

        // The sums and the count come from two separate repository queries over the same window.
        // BankCardSum is filled from the purse total.
        var periodSummary = await _transactionRepository
                .GetTransactionPeriodSummary(staff.Id, fromUtc, toUtc);
        
        totalCount = await _reportRepository
            .SelectOperationsTotalCountAsync(staff.Id, fromUtc, toUtc);

        return new TransactionTotalModel
        {
            Sum = periodSummary.TotalSum,
            CompensationSum = periodSummary.TotalCompensationSum,
            BankCardSum = periodSummary.TotalPurseSum,
            OperationsTotalCount = totalCount
        };
    }

    public async Task<PagedList<OperationsReportItemModel>> SelectOperationsAsync(string userName, CustomerOperationFilter filter)
    {
        var staff = _staffRepository.GetStaffByUserName(userName, true);

        // A missing local bound stays null rather than being converted.
        DateTime? fromUtc = filter.FromLocal == null ? null : staff.ToUtc(filter.FromLocal.Value);
        DateTime? toUtc = filter.ToLocal == null ? null : staff.ToUtc(filter.ToLocal.Value);
        // A catering point type can map to zero or one order type and to zero or more transaction
        // types, and unmapped types are dropped. If the filter has no types at all, both arrays
        // are null.
        var deliveryTypes = filter.CateringPointTypes?.Select(CateringPointTypeConverter.TryConvertToOrderType)
            .Where(x => x.HasValue).Select(x => x!.Value).ToArray();
        var transactionTypes = filter.CateringPointTypes?.Select(CateringPointTypeConverter.TryConvertToTransactionType)
            .Where(x => x != null).SelectMany(x => x!).ToArray();
        var page = await _reportRepository
            .SelectOperationsAsync(staff.Id, filter.Page, filter.Limit, fromUtc, toUtc,
                deliveryTypes, transactionTypes, filter.SearchString);

        // Cancellations are looked up only for operations on this page that have a transaction.
        var transactionIds = page.Items.Select(x => x.TransactionId).Where(x => x.HasValue).Select(x => x!.Value)
            .ToArray();
        var cancellationOperations = await _transactionRepository.FindCancellationTransactionsAsync(transactionIds);

        // Debts are fetched for the whole staff record, not per page, and are evaluated against
        // the current UTC time and the configured debit delay.
        var orderDebits = _alfaRepository.GetAlfaOrderDebts(staff.Id, true, AlfaSettings.SecondsDebitProceed, DateTime.UtcNow);

        return OperationsReportBuilder.BuildOperationsReport(
            page.Items, page.Total, cancellationOperations, staff, ServiceSettings.WebsiteDomain, orderDebits);
    }

    public async Task<OperationDetailsModel> FindOperationDetails(string userName, int operationId)
    {
        // Existence is checked before ownership. A missing id therefore raises the not-found error
        // even for a caller who would not have access.
        var operation = await _reportRepository.FindOperationAsync(operationId);
        if (operation == null)
        {
            throw new ResultNullParameterException($"Operation with id {operationId} was not found");
        }

        var staff = _staffRepository.GetStaffByUserName(userName, true);
        if (staff.Id != operation.StaffId)
        {
            throw new AccessDeniedException($"No access to operation for {userName}");
        }

        // The id passed here is null when the operation has no transaction.
        var cancellationTransaction =
            await _transactionRepository.FindCancellationTransactionAsync(operation.Transaction?.Id);

        GetAlfaOrderDebtsResult? alfaOrderDebt = null;
        if (operation.Transaction != null)
        {
            // Of all the staff member's debts, only the one for this transaction is kept. It stays
            // null if none matches.
            alfaOrderDebt = _alfaRepository.GetAlfaOrderDebts(staff.Id, true, AlfaSettings.SecondsDebitProceed, DateTime.UtcNow)
                .FirstOrDefault(x => x.TransactionId == operation.Transaction.Id);
        }

        return OperationsReportBuilder.BuildOperationDetails(operation, cancellationTransaction, staff, alfaOrderDebt);
    }
}

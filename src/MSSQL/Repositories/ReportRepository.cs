/*
 * Builds a staff member's operations history from transactions and charges. SelectAsync loads both
 * for a period, classifies transactions as payments or cancels using parent sums, attaches orders,
 * and gives charges negated ids; the public methods count, filter and page that list in memory or
 * fetch one operation by the sign of its id. A separate repository lists join-delivery orders with
 * dishes as JSON.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Dtos.Operations;
using telmeRex.MSSQL.Helpers;
using telmeRex.MSSQL.Models;
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.MSSQL.Repositories;

public class ReportRepository(CoreDbContext context)
{
    /// <summary>
    /// Operation type codes written into OperationsReport.OperationType.
    /// </summary>
    private const int Payment = 0, Charge = 1, Debiting = 2, Cancel = 3, PartialCancel = 4;

    private readonly CoreDbContext _context = context;

    /// <summary>
    /// fromUtc is inclusive and toUtc exclusive for both transactions and charges; a null bound
    /// leaves that side open.
    /// </summary>
    private async Task<List<(OperationsReport Report, byte? Type)>> SelectAsync(int staffId, DateTime? fromUtc, DateTime? toUtc)
    {
        var transactions = await _context.Transactions
            .Include(t => t.CateringPoint).ThenInclude(cp => cp.City)
            .Include(t => t.CateringPoint).ThenInclude(cp => cp.CateringPoint_TakeAway)
            .Where(t => t.StaffId == staffId && (fromUtc == null || t.DateTimeUtc >= fromUtc) && (toUtc == null || t.DateTimeUtc < toUtc))
            .ToListAsync();
        var ids = transactions.Select(t => t.Id).ToList();
        var parentIds = transactions.Where(t => t.ParentTransactionId != null).Select(t => t.ParentTransactionId.Value).ToList();
        // Sums of the parent transactions, needed to tell a full cancel from a partial one.
        var parentSums = await _context.Transactions.Where(t => parentIds.Contains(t.Id)).ToDictionaryAsync(t => t.Id, t => t.Sum);
        var orders = await _context.OrderStaff
            .Where(o => o.TransactionId != null && ids.Contains(o.TransactionId.Value))
            .Select(o => new
            {
                TransactionId = o.TransactionId.Value,
                Dto = new OrderStaffDto
                {
                    Id = o.Id,
                    StatusId = (byte)o.StatusId,
                    Status = o.Status,
                    Type = o.Type,
                    OrderType = o.OrderType,
                    CommittedUtc = o.CommittedUtc,
                    OrderTimeUtc = o.OrderTimeUtc,
                    EstimatedDeliveryOrderDateTimeUtc = o.EstimatedDeliveryOrderDateTimeUtc
                }
            })
            .ToListAsync();
        var charges = await _context.Charges
            .Where(c => c.StaffId == staffId && (fromUtc == null || c.DateTimeUtc >= fromUtc) && (toUtc == null || c.DateTimeUtc < toUtc))
            .ToListAsync();

        // A transaction with a parent is a cancel, shown with its sum negated; it is partial when
        // the parent's sum exceeds that negated sum. Parent 500 with child -200 gives 500 > 200, a
        // partial cancel shown as 200; child -500 gives a full cancel. A missing parent counts as
        // 0. The raw transaction Type travels in the tuple for later filtering.
        var operations = transactions.Select(t => (new OperationsReport
        {
            Id = (int)t.Id,
            TransactionId = t.Id,
            OperationType = t.ParentTransactionId == null ? Payment
                : parentSums.GetValueOrDefault(t.ParentTransactionId.Value) > -t.Sum ? PartialCancel : Cancel,
            DateTimeUtc = t.DateTimeUtc,
            Sum = t.ParentTransactionId == null ? t.Sum : -t.Sum,
            OrderStaff = orders.FirstOrDefault(o => o.TransactionId == t.Id)?.Dto,
            CateringPoint = t.CateringPoint
        }, (byte?)t.Type)).ToList();
        // Charge ids are negated to keep them apart from transaction ids, and FindOperationAsync
        // uses the sign to pick the table. A non-negative combined sum is a Charge, a negative one
        // a Debiting, and the sum is shown negated, so 300 plus 0 becomes a Charge of -300.
        operations.AddRange(charges.Select(c => (new OperationsReport
        {
            Id = -c.Id,
            OperationType = c.CompensationSum + c.OrganizationLimitSum >= 0 ? Charge : Debiting,
            DateTimeUtc = c.DateTimeUtc,
            Sum = -(c.CompensationSum + c.OrganizationLimitSum)
        }, (byte?)null)));
        return operations;
    }

    public async Task<int> SelectOperationsTotalCountAsync(int staffId, DateTime fromUtc, DateTime toUtc)
    {
        // Counts every operation in the period, without the type or search filters
        // SelectOperationsAsync applies.
        return (await SelectAsync(staffId, fromUtc, toUtc)).Count;
    }

    public async Task<PagedList<OperationsReport>> SelectOperationsAsync(int staffId, int page, int limit, DateTime? fromUtc, DateTime? toUtc,
        OrderDeliveryType[] deliveryTypes, TransactionType[] transactionTypes, string searchString)
    {
        var byType = deliveryTypes is { Length: > 0 } || transactionTypes is { Length: > 0 };
        // A type filter is active when either array has entries; an operation then passes if its
        // order's delivery type or its transaction type is listed, so charges never pass. With a
        // search string, only operations whose catering point name contains it pass, which also
        // drops charges.
        var operations = (await SelectAsync(staffId, fromUtc, toUtc))
            .Where(o => !byType
                        || o.Report.OrderStaff != null && deliveryTypes!.Contains(o.Report.OrderStaff.OrderType)
                        || o.Type != null && transactionTypes!.Contains((TransactionType)o.Type.Value))
            .Where(o => string.IsNullOrWhiteSpace(searchString)
                        || o.Report.CateringPoint?.Name?.Contains(searchString.Trim(), StringComparison.CurrentCultureIgnoreCase) == true)
            .Select(o => o.Report)
            .OrderByDescending(o => o.DateTimeUtc)
            .ToList();

        // Paging happens after filtering and newest-first sorting; the total passed on is the
        // filtered count.
        return new PagedList<OperationsReport>(operations.Skip((page - 1) * limit).Take(limit), operations.Count, page);
    }

    public async Task<OperationsReportDto> FindOperationAsync(int operationId)
    {
        // Negative ids come from charges in SelectAsync, so the charge id is the negated value;
        // its Sum here is the raw total, not negated as in the list.
        if (operationId < 0)
        {
            var charge = await _context.Charges.FirstOrDefaultAsync(c => c.Id == -operationId);
            return charge == null ? null : new OperationsReportDto
            {
                Id = operationId,
                StaffId = charge.StaffId,
                DateTimeUtc = charge.DateTimeUtc,
                Sum = charge.CompensationSum + charge.OrganizationLimitSum
            };
        }

        var transaction = await _context.Transactions.Include(t => t.CateringPoint).FirstOrDefaultAsync(t => t.Id == operationId);
        if (transaction == null)
        {
            return null;
        }

        // OrderStaff is the first order linked to the transaction, loaded with dishes, status and
        // type, or null when there is none.
        return new OperationsReportDto
        {
            Id = operationId,
            StaffId = transaction.StaffId,
            DateTimeUtc = transaction.DateTimeUtc,
            Sum = transaction.Sum,
            Transaction = transaction,
            CateringPoint = transaction.CateringPoint,
            OrderStaff = await _context.OrderStaff
                .Include(o => o.Dishes).Include(o => o.Status).Include(o => o.Type)
                .FirstOrDefaultAsync(o => o.TransactionId == transaction.Id)
        };
    }
}

public class JoinOrderStaffRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    public IEnumerable<JoinDeliveryOrder> GetJoinDeliveryOrdersInPeriod(string userName, string userRole, DateTime fromUtc, DateTime toUtc,
        string cateringPointIds, out int ordersCount)
    {
        // ClientId of the named user, or 0 when no non-deleted user matches.
        var clientId = _context.Users.Where(u => u.Name == userName && !u.IsDeleted).Select(u => u.Staff.ClientId).FirstOrDefault();
        // Comma-separated ids; int.Parse throws FormatException on any entry that is not an
        // integer.
        var pointIds = string.IsNullOrEmpty(cateringPointIds) ? null : cateringPointIds.Split(',').Select(int.Parse).ToList();
        // When userRole is "A" orders of every client are kept, otherwise only those from staff of
        // the user's client; a non-null pointIds further limits the catering points.
        var orders = _context.OrderStaff
            .Where(o => o.OrderType == OrderDeliveryType.JoinDelivery && !o.IsDeleted && o.CreatedUtc >= fromUtc && o.CreatedUtc < toUtc)
            .Where(o => userRole == "A" || o.Staff.ClientId == clientId)
            .Where(o => pointIds == null || pointIds.Contains(o.CateringPointId.Value));
        // Counts with a separate query before the includes and ordering are added.
        ordersCount = orders.Count();

        // Dishes are serialized to a JSON array of objects holding only Name, Count and Price.
        return orders
            .Include(o => o.Dishes).Include(o => o.CateringPoint).Include(o => o.Staff)
            .OrderBy(o => o.CreatedUtc)
            .ToList()
            .Select(o => new JoinDeliveryOrder
            {
                OrderId = o.Id,
                RestaurantId = o.CateringPointId,
                RestaurantName = o.CateringPoint?.Name,
                RestaurantLegalEntity = o.CateringPoint?.LegalEntity,
                CreatedUtc = o.CreatedUtc,
                CustomerPhone = o.Staff.Phone,
                Dishes = JsonConvert.SerializeObject(o.Dishes.Select(d => new { d.Name, d.Count, d.Price }))
            })
            .ToList();
    }
}

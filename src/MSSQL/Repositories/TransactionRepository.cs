/*
 * Reads staff transactions for reports and totals, and records new ones with their sum split into
 * compensation, purse and surcharge parts. Most reads share InPeriod, whose half-open time window
 * underlies the period totals. The transaction list for a user pages the rows, then adds order
 * dish lists and unpaid purse flags from two further queries keyed on that page's ids.
 * TransactionBaseRepository loads the staff graph through the staff repository, asks the payment
 * opportunity service to decompose the sum and saves the resulting row.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;
using telmeRex.Services.Contracts;

namespace telmeRex.MSSQL.Repositories;

public class TransactionRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    /// <summary>
    /// Filters by staff with the start inclusive and the end exclusive.
    /// </summary>
    private IQueryable<Transaction> InPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return _context.Transactions.Where(t => t.StaffId == staffId && t.DateTimeUtc >= startUtc && t.DateTimeUtc < endUtc);
    }

    public IQueryable<Transaction> GetTransactionsInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc);
    }

    public decimal GetTransactionsSumsInPeriod(
        int staffId,
        DateTime startUtc,
        DateTime endUtc,
        out decimal compensationSpentSum,
        out decimal accumulatedCompensationSpentSum,
        out decimal totalSpentSum,
        out decimal privateSpentSum)
    {
        // Loads the period's rows once and sums four columns in memory. The return value leaves
        // out the purse part: a total of 1000 with 200 paid from the purse returns 800.
        var transactions = GetTransactionsInPeriod(staffId, startUtc, endUtc).ToList();
        compensationSpentSum = transactions.Sum(t => t.CompensationSum);
        accumulatedCompensationSpentSum = transactions.Sum(t => t.AccumulatedCompensationSum);
        totalSpentSum = transactions.Sum(t => t.Sum);
        privateSpentSum = transactions.Sum(t => t.PurseSum);
        return totalSpentSum - privateSpentSum;
    }

    public decimal GetTransactionSumInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        // Gives the same figure as the return value of GetTransactionsSumsInPeriod, computed in
        // the database without loading rows.
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum - t.PurseSum);
    }

    public decimal GetTransactionSurchargeSumInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        // The part that was neither compensated nor paid from the purse: Sum 1000, CompensationSum
        // 600 and PurseSum 200 give 200.
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum - t.CompensationSum - t.PurseSum);
    }

    public decimal GetSpentTransactionsSum(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum);
    }

    public decimal GetOfflineTransactionSum(Staff staff, DateTime dateUtc)
    {
        // There is no lower bound: every offline transaction not yet marked filled, up to and
        // including dateUtc, counts.
        return _context.Transactions.Where(t => t.StaffId == staff.Id && t.IsOffline && !t.IsFilled && t.DateTimeUtc <= dateUtc).Sum(t => t.Sum);
    }

    public Task<decimal> GetTransactionPurseSumInPeriodAsync(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).SumAsync(t => t.PurseSum);
    }

    public Task<decimal> GetTransactionCompensatedSumAsync(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).SumAsync(t => t.CompensationSum);
    }

    public IEnumerable<TransactionListItem> GetTransactionsForStaff(string userName, int page, int limit, int? type, out int resultsCount)
    {
        // The staff is found inside the same query through a non-deleted user with this name; a
        // null type matches every type.
        var transactions = _context.Transactions
            .Where(t => _context.Users.Any(u => u.Name == userName && !u.IsDeleted && u.StaffId == t.StaffId) && (type == null || t.Type == type));
        // Counted before paging so the caller gets the total across all pages.
        resultsCount = transactions.Count();
        // Page is 1-based: page 3 with limit 20 skips 40 rows and returns the next 20, newest
        // first.
        var items = transactions
            .Include(t => t.CateringPoint)
            .OrderByDescending(t => t.DateTimeUtc)
            .Skip((page - 1) * limit)
            .Take(limit)
            .ToList();
        var ids = items.Select(t => t.Id).ToList();
        // Orders and unpaid flags are fetched only for the ids on this page.
        var orders = _context.OrderStaff.Include(o => o.Dishes).Where(o => o.TransactionId != null && ids.Contains(o.TransactionId.Value)).ToList();
        var unpaid = UnpaidAlfaTransactionIds(ids);

        // A transaction counts as purse-paid only when its purse part is nonzero and none of its
        // cart items belong to an unpaid order. If several orders point at one transaction, the
        // first one found supplies the dish list.
        return items.Select(t => new TransactionListItem
        {
            Id = t.Id,
            DateTimeUtc = t.DateTimeUtc,
            DateCreatedUtc = t.DateCreatedUtc,
            Type = t.Type,
            CateringPointId = t.CateringPointId,
            CateringPointName = t.CateringPoint?.Name,
            CateringPointAddress = t.CateringPoint?.Address,
            CateringPointLogo = t.CateringPoint?.LogoId,
            Sum = t.Sum,
            CompensationSum = t.CompensationSum,
            SurchargeSum = t.SurchargeSum,
            PurseSum = t.PurseSum,
            IsPurseSumPaid = t.PurseSum != 0 && !unpaid.Contains(t.Id),
            OrderItems = OrderItemsJson(orders.FirstOrDefault(o => o.TransactionId == t.Id))
        }).ToList();
    }

    /// <summary>
    /// Returns null when there is no order or it has no dishes. Otherwise it returns a JSON array
    /// of string maps, with the count cast to int, which drops any fraction, and the price
    /// formatted in the invariant culture so the decimal separator is a point.
    /// </summary>
    private static string OrderItemsJson(OrderStaff order)
    {
        return order == null || order.Dishes.Count == 0
            ? null
            : JsonConvert.SerializeObject(order.Dishes.Select(d => new Dictionary<string, string>
            {
                ["OrderItemName"] = d.Name,
                ["OrderItemCount"] = ((int)d.Count).ToString(),
                ["OrderItemPrice"] = d.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)
            }));
    }

    /// <summary>
    /// Follows each unpaid order through its bundle to the bundle's cart items and collects their
    /// transaction ids, keeping only those in the given list.
    /// </summary>
    private HashSet<long> UnpaidAlfaTransactionIds(List<long> ids)
    {
        return _context.AlfaOrders
            .Where(o => !o.IsPaid)
            .SelectMany(o => o.AlfaOrder_Bundle.AlfaBundle.AlfaBundle_CartItem.Select(ci => ci.AlfaCartItem.TransactionId))
            .Where(id => ids.Contains(id))
            .ToHashSet();
    }

    public async Task<TransactionPeriodSummary> GetTransactionPeriodSummary(int staffId, DateTime startUtc, DateTime endUtc)
    {
        // Loads the rows and totals three columns in memory; an empty period yields zeros.
        var transactions = await InPeriod(staffId, startUtc, endUtc).ToListAsync();
        return new TransactionPeriodSummary
        {
            TotalSum = transactions.Sum(t => t.Sum),
            TotalCompensationSum = transactions.Sum(t => t.CompensationSum),
            TotalPurseSum = transactions.Sum(t => t.PurseSum)
        };
    }

    /// <summary>
    /// Finds rows whose parent is one of the given ids, that is, the cancellations of those
    /// transactions.
    /// </summary>
    public Task<Transaction[]> FindCancellationTransactionsAsync(long[] transactionIds)
    {
        return _context.Transactions
            .Where(t => t.ParentTransactionId != null && transactionIds.Contains(t.ParentTransactionId.Value))
            .ToArrayAsync();
    }

    public Task<Transaction> FindCancellationTransactionAsync(long? transactionId)
    {
        // A null id makes the predicate false for every row, so the result is null.
        return _context.Transactions.FirstOrDefaultAsync(t => transactionId != null && t.ParentTransactionId == transactionId);
    }
}

public class TransactionBaseRepository(
    CoreDbContext context,
    IStaffRepository staffRepository,
    IPaymentOpportunityService paymentOpportunityService)
{
    private readonly CoreDbContext _context = context;
    private readonly IStaffRepository _staffRepository = staffRepository;
    private readonly IPaymentOpportunityService _paymentOpportunityService = paymentOpportunityService;

    public void Save(TransactionBase transaction)
    {
        // The staff is loaded with its full graph, binding cards included, and passed to the
        // decomposition without a null check.
        var staff = _staffRepository.GetStaffInclude(transaction.StaffId);
        var decomposition = _paymentOpportunityService.DecompositionForSumByBalancePeriod(staff, transaction.DateTimeUtc, transaction.Sum);
        // The surcharge is taken from the purse only when the staff has a current binding card and
        // is allowed to pay privately; otherwise the purse part is zero.
        var purseSum = decomposition.HaveCurrentBindingCard && decomposition.StaffAllowToBeFizik ? decomposition.Surcharge : 0;
        // Compensation is the sum minus the surcharge, and the surcharge field keeps only what the
        // purse does not cover. With Sum 1000 and Surcharge 300, purse allowed gives compensation
        // 700, purse 300 and surcharge 0; not allowed gives 700, 0 and 300. The three parts always
        // add up to Sum.
        var entity = new Transaction
        {
            DeviceId = transaction.DeviceId,
            DeviceTransactionId = transaction.DeviceTransactionId,
            CateringPointId = transaction.CateringPointId,
            DateTimeUtc = transaction.DateTimeUtc,
            StaffId = transaction.StaffId,
            CardId = transaction.CardId,
            Sum = transaction.Sum,
            CompensationSum = transaction.Sum - decomposition.Surcharge,
            PurseSum = purseSum,
            SurchargeSum = decomposition.Surcharge - purseSum,
            DateCreatedUtc = transaction.DateCreatedUtc,
            Type = transaction.Type,
            CreatedBy = transaction.CreatedBy,
            ExternalId = transaction.ExternalId,
            ExternalDeviceId = transaction.ExternalDeviceId
        };
        _context.Transactions.Add(entity);
        _context.SaveChanges();
        // The database-generated id is available only after SaveChanges, and it is copied back so
        // callers can read it from the object they passed in.
        transaction.Id = entity.Id;
    }
}

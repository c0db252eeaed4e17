/*
 * Queries a staff member's orders created before a delay window: unpaid ones are loaded in full or
 * totalled, their transaction ids are collected, and SetPaid marks one order settled.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class AlfaRepository(CoreDbContext context) : IAlfaRepository
{
    private readonly CoreDbContext _context = context;

    private IQueryable<AlfaOrder> Debts(int staffId, int secondsDebitProceed)
    {
        // Only orders created at least secondsDebitProceed seconds before now count; with 300, an
        // order from two minutes ago is left out.
        var createdBeforeUtc = DateTime.UtcNow.AddSeconds(-secondsDebitProceed);
        return _context.AlfaOrders.Where(o => o.StaffId == staffId && !o.IsPaid && o.CreatedUtc <= createdBeforeUtc);
    }

    public IEnumerable<AlfaOrder> GetDebtOrders(int staffId, out decimal debtSum, out int debtCount, int secondsDebitProceed)
    {
        var orders = Debts(staffId, secondsDebitProceed)
            .Include(o => o.AlfaOrder_Bundle).ThenInclude(b => b.AlfaBundle).ThenInclude(b => b.AlfaBundle_CartItem)
            .ThenInclude(ci => ci.AlfaCartItem).ThenInclude(ci => ci.Transaction).ThenInclude(t => t.CateringPoint)
            .OrderBy(o => o.CreatedUtc)
            .ToList();
        // AmountKop values are summed and then divided by 100, so 12000 and 345 give 123.45; with
        // no orders the sum is 0.
        debtSum = orders.Sum(o => o.AmountKop) / 100m;
        debtCount = orders.Count;
        return orders;
    }

    public decimal GetDebtOrdersSum(int staffId, out int debtCount, out DateTime? firstDebtUtc, int secondsDebitProceed)
    {
        var orders = Debts(staffId, secondsDebitProceed).Select(o => new { o.AmountKop, o.CreatedUtc }).ToList();
        debtCount = orders.Count;
        // Guarded because Min throws on an empty sequence; with no debts firstDebtUtc is null.
        firstDebtUtc = orders.Count == 0 ? null : orders.Min(o => o.CreatedUtc);
        return orders.Sum(o => o.AmountKop) / 100m;
    }

    public IEnumerable<GetAlfaOrderDebtsResult> GetAlfaOrderDebts(int staffId, bool onlyUnpaid, int secondsDebitProceed, DateTime nowUtc)
    {
        var createdBeforeUtc = nowUtc.AddSeconds(-secondsDebitProceed);
        // Uses the caller's nowUtc instead of the clock, includes paid orders too when onlyUnpaid
        // is false, and returns a transaction id once even if several cart items share it.
        return _context.AlfaOrders
            .Where(o => o.StaffId == staffId && (!onlyUnpaid || !o.IsPaid) && o.CreatedUtc <= createdBeforeUtc)
            .SelectMany(o => o.AlfaOrder_Bundle.AlfaBundle.AlfaBundle_CartItem.Select(ci => ci.AlfaCartItem.TransactionId))
            .Distinct()
            .Select(id => new GetAlfaOrderDebtsResult { TransactionId = id })
            .ToList();
    }

    public void SetPaid(AlfaOrder order)
    {
        order.IsPaid = true;
        // Saves every pending change tracked by the context, not only this order.
        _context.SaveChanges();
    }
}

using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class TransactionRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    private IQueryable<Transaction> InPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return _context.Transactions.Where(t => t.StaffId == staffId && t.DateTimeUtc >= startUtc && t.DateTimeUtc < endUtc);
    }

    public IEnumerable<Transaction> GetTransactionsInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).ToList();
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
        var transactions = GetTransactionsInPeriod(staffId, startUtc, endUtc).ToList();
        compensationSpentSum = transactions.Sum(t => t.CompensationSum);
        accumulatedCompensationSpentSum = transactions.Sum(t => t.AccumulatedCompensationSum);
        totalSpentSum = transactions.Sum(t => t.Sum);
        privateSpentSum = transactions.Sum(t => t.PurseSum);
        return totalSpentSum - privateSpentSum;
    }

    public decimal GetTransactionSumInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum - t.PurseSum);
    }

    public decimal GetTransactionSurchargeSumInPeriod(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum - t.CompensationSum - t.PurseSum);
    }

    public decimal GetSpentTransactionsSum(int staffId, DateTime startUtc, DateTime endUtc)
    {
        return InPeriod(staffId, startUtc, endUtc).Sum(t => t.Sum);
    }

    public decimal GetOfflineTransactionSum(Staff staff, DateTime dateUtc)
    {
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
}

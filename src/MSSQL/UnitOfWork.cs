/*
 * Commits all changes pending in the shared context and returns the number of rows written.
 */
using telmeRex.MSSQL.Interfaces;

namespace telmeRex.MSSQL;

public class UnitOfWork(CoreDbContext context) : IUnitOfWork
{
    public int Commit()
    {
        return context.SaveChanges();
    }

    public Task<int> CommitAsync()
    {
        return context.SaveChangesAsync();
    }
}

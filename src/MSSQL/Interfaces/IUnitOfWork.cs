/*
 * Saves pending changes in one call, synchronously or asynchronously, returning an int.
 */
namespace telmeRex.MSSQL.Interfaces;

public interface IUnitOfWork
{
    int Commit();
    Task<int> CommitAsync();
}

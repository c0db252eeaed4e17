/*
 * Declares one asynchronous commit operation with no arguments and no result.
 */
namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IUnitOfWork
{
    Task CommitAsync();
}

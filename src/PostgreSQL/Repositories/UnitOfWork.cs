/*
 * Saves every pending change tracked by the injected RestaurantDbContext with one SaveChangesAsync
 * call.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class UnitOfWork(RestaurantDbContext context) : IUnitOfWork
{
    public async Task CommitAsync()
    {
        await context.SaveChangesAsync();
    }
}

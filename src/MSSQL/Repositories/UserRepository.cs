/*
 * Loads users with their staff, client, cards and roles eager-loaded through one split query, and
 * saves profile flags and ratings on tracked users. Name lookups skip soft-deleted users while the
 * id lookup does not. Each save writes through the shared context at once.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class UserRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    private IQueryable<User> Query()
    {
        return _context.Users
            .Include(u => u.Staff).ThenInclude(s => s.Client).ThenInclude(c => c.City)
            .Include(u => u.Staff).ThenInclude(s => s.Client).ThenInclude(c => c.AllowedCateringPointClients)
            .Include(u => u.Staff).ThenInclude(s => s.Users).ThenInclude(su => su.User_Role)
            .Include(u => u.Staff).ThenInclude(s => s.BindingCards)
            .AsSplitQuery();
    }

    public User GetUserByName(string userName)
    {
        return Query().FirstOrDefault(u => u.Name == userName && !u.IsDeleted);
    }

    public Task<User> GetUserByNameAsync(string userName)
    {
        return Query().FirstOrDefaultAsync(u => u.Name == userName && !u.IsDeleted);
    }

    public User GetUserById(int userId)
    {
        return Query().FirstOrDefault(u => u.Id == userId);
    }

    /// <summary>
    /// Persists only when the user was loaded through this context, as the lookups here do.
    /// </summary>
    public void SaveUserActivity(User user, bool isUserAgreementAccepted, bool hasSeenOnBoarding, bool hasSeenMobileOnBoarding, bool isNewUser)
    {
        user.IsUserAgreementAccepted = isUserAgreementAccepted;
        user.HasSeenOnBoarding = hasSeenOnBoarding;
        user.HasSeenMobileOnBoarding = hasSeenMobileOnBoarding;
        user.IsNewUser = isNewUser;
        _context.SaveChanges();
    }

    public void SaveNewPersonalAreaRating(sbyte rating, int userId)
    {
        // There is no null check, so an unknown user id fails on the next line.
        var user = GetUserById(userId);
        user.NewPersonalAreaRating = rating;
        _context.SaveChanges();
    }
}

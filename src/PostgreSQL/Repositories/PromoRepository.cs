/*
 * Lists, checks and stores restaurant promos, each a date range with a type and a condition. The
 * listing narrows by restaurant ids, manager user, date window and actuality, then either pages or
 * returns everything as one page. HasManyIntersections decides whether a range overlaps another
 * live promo of the restaurant. Creation writes one promo per restaurant id.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class PromoRepository(RestaurantDbContext context) : IPromoRepository
{
    private readonly RestaurantDbContext _context = context;

    private IQueryable<Promo> Promos => _context.Promos.Where(x => !x.IsDeleted);

    public async Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter)
    {
        var query = Promos.AsNoTracking().Include(x => x.PromoSchedules).AsQueryable();
        // All filters combine with AND. An empty restaurant list means no restaurant filter.
        if (filter.RestaurantIds is { Count: > 0 })
        {
            query = query.Where(x => filter.RestaurantIds.Contains(x.RestaurantId));
        }

        if (filter.UserId is not null)
        {
            query = query.Where(x => x.Restaurant.ManagerRestaurants.Any(m => m.Manager.UserId == filter.UserId));
        }

        if (filter.From is not null)
        {
            // From and To keep the promos that overlap the window, with a null DateTo read as
            // open-ended.
            query = query.Where(x => x.DateTo == null || x.DateTo >= filter.From);
        }

        if (filter.To is not null)
        {
            query = query.Where(x => x.DateFrom <= filter.To);
        }

        if (filter.IsActual)
        {
            var now = DateTime.UtcNow;
            query = query.Where(x => x.DateTo == null || x.DateTo > now);
        }

        // Id breaks ties on DateFrom so that pages stay stable.
        query = query.OrderBy(x => x.DateFrom).ThenBy(x => x.Id);
        PagedList<Promo> promos;
        if (filter.UsePagination)
        {
            promos = await query.ToPagedListAsync(filter.Page, filter.Count);
        }
        else
        {
            var items = await query.ToListAsync();
            // Without pagination everything comes back as page 1, sized to the result, so Count is
            // 0 when nothing matches.
            promos = new PagedList<Promo>(items, items.Count, 1, items.Count);
        }

        return new PagedList<RestaurantPromoDto>(promos.Items.Select(x => x.ConvertPromoDto()).ToList(),
            promos.Total, promos.Page, promos.Count);
    }

    public async Task<bool> HasManyIntersections(Guid restaurantId, DateTime? dateFrom, DateTime? dateTo, Guid? promoId,
        PeriodMode periodMode = PeriodMode.Period)
    {
        // The start falls back to the stored DateFrom of promoId, then to now. The end is dropped
        // for an always-on promo, so its range has no end.
        var from = dateFrom ?? await Promos.Where(x => x.Id == promoId).Select(x => (DateTime?)x.DateFrom).FirstOrDefaultAsync()
            ?? DateTime.UtcNow;
        var to = periodMode == PeriodMode.Always ? null : dateTo;
        // Returns true when any other promo of the restaurant overlaps. For example, a range from
        // day 10 to day 20 meets one that starts on day 15 with no end.
        return await Promos.AnyAsync(x => x.RestaurantId == restaurantId
                                          && (promoId == null || x.Id != promoId)
                                          && (to == null || x.DateFrom <= to)
                                          && (x.DateTo == null || x.DateTo >= from));
    }

    public async Task<bool> CreatePromoAsync(RestaurantPromoCreateModel model)
    {
        // One promo is added per restaurant id. An empty list saves nothing and returns false.
        _context.Promos.AddRange(model.RestaurantIds.Select(restaurantId => new Promo
        {
            RestaurantId = restaurantId,
            DateFrom = model.DateFrom ?? DateTime.UtcNow,
            DateTo = model.PeriodMode == PeriodMode.Always ? null : model.DateTo,
            Type = model.Type,
            TypeData = model.TypeData,
            ConditionType = model.ConditionType,
            ConditionData = model.ConditionData
        }));
        return await _context.SaveChangesAsync() > 0;
    }

    public Task<Promo> GetPromoAsync(Guid id, bool isTracking = false)
    {
        var query = Promos.Include(x => x.PromoSchedules);
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Promo> UpdatePromoAsync(Promo promo, RestaurantPromoUpdateModel model)
    {
        promo.DateFrom = model.DateFrom ?? promo.DateFrom;
        // The promo must be tracked. DateFrom is kept when the model gives none, but DateTo is
        // always taken from the model, so null removes the end.
        promo.DateTo = model.DateTo;
        await _context.SaveChangesAsync();
        return promo;
    }

    public async Task<bool> DeletePromoAsync(Promo promo)
    {
        promo.IsDeleted = true;
        return await _context.SaveChangesAsync() > 0;
    }
}

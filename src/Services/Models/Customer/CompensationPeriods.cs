/*
 * Decides when compensation payment is allowed at a restaurant from a set of time-window rules,
 * and builds the customer-facing messages. The base class filters the rules once, in its
 * constructor. The derived class then matches those rules per restaurant, where a rule with no
 * catering points applies everywhere, and checks the current staff time against their windows.
 */
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Models.NewCompensation;
using telmeRex.Utils;

namespace telmeRex.Services.Models.Customer;

public class CompensationPeriods
{
    private const string DenyMessage = "Оплата по DRALEFEN в этом заведении запрещена работодателем.";
    private const string CardMessage = " Но вы можете оплатить счет с банковской карты.";

    protected readonly List<CompensationRule> _rules;

    public CompensationPeriods(IEnumerable<CompensationRule> rules, CateringPointProductType productId = CateringPointProductType.Undefined)
    {
        // Undefined keeps rules for every product; otherwise only rules whose ProductId equals the
        // enum value cast to short are kept. Rules missing either time are dropped, so later
        // comparisons never see nulls.
        _rules = rules.Where(r => (productId == CateringPointProductType.Undefined || r.ProductId == (short)productId) && r.TimeFrom != null && r.TimeTo != null).ToList();
    }

    public static string GetCompensationDenyMessage(bool hasBindingCard)
    {
        return hasBindingCard ? DenyMessage + CardMessage : DenyMessage;
    }

    protected static string GetTimeMessage(IEnumerable<CompensationRule> rules, bool chargeOnWeekends, bool hasBindingCard)
    {
        // Each window becomes a from–to phrase, and the phrases are joined with commas. A
        // working-days suffix is added when weekend charging is off, and the card sentence is
        // added when the user has a bound card.
        var times = string.Join(", ", rules.Select(r => $"с {r.TimeFrom:hh\\:mm} до {r.TimeTo:hh\\:mm}"));
        var message = "Оплата по DRALEFEN в этом заведении доступна " + times + (chargeOnWeekends ? "." : " по рабочим дням.");
        return hasBindingCard ? message + CardMessage : message;
    }
}

public class CompensationPeriodsWithRestaurants : CompensationPeriods
{
    public CompensationPeriodsWithRestaurants(IEnumerable<CompensationRule> rules, CateringPointProductType productId = CateringPointProductType.Undefined)
        : base(rules, productId)
    {
    }

    private List<CompensationRule> GetRules(int restaurantId)
    {
        return _rules.Where(r => r.CateringPoints.Count == 0 || r.CateringPoints.Any(cp => cp.CateringPointId == restaurantId)).ToList();
    }

    public IEnumerable<PeriodModel> GetTimePeriods(int restaurantId)
    {
        return GetRules(restaurantId).Select(r => new PeriodModel { From = r.TimeFrom?.ToString(@"hh\:mm"), To = r.TimeTo?.ToString(@"hh\:mm") }).ToList();
    }

    public void CheckPoints<T>(IEnumerable<T> points, bool chargeOnWeekends, DateTime staffNow, bool isDayOff, Action<T> lockPoint)
        where T : IRestaurantItem
    {
        // lockPoint runs once for each point not allowed now; allowed points are left untouched.
        foreach (var point in points.Where(p => !IsAllowByNow(p.Id, isDayOff, staffNow, chargeOnWeekends)))
        {
            lockPoint(point);
        }
    }

    public bool IsAllowByNow(int restaurantId, bool isDayOff, DateTime staffNow, bool chargeOnWeekends)
    {
        // A day off blocks payment unless weekend charging is enabled, and this is checked before
        // any rule.
        if (isDayOff && !chargeOnWeekends)
        {
            return false;
        }

        var time = staffNow.TimeOfDay;
        // Bounds are inclusive: with a 12:00–15:00 rule, 15:00 is allowed and 15:01 is not.
        return GetRules(restaurantId).Any(r => r.TimeFrom <= time && time <= r.TimeTo);
    }

    public string GetMessageByNow(bool chargeOnWeekends, int restaurantId, bool hasBindingCard)
    {
        var rules = GetRules(restaurantId);
        // Lists every window that applies to the restaurant, whatever the current time. Returns
        // null when none apply.
        return rules.Count == 0 ? null : GetTimeMessage(rules, chargeOnWeekends, hasBindingCard);
    }
}

/*
 * Reads staff records, their vacations, compensation rules and charges, and writes back contact
 * details. Lookups either hit the bare Staff set or go through Query, which can eager-load the
 * client, cards and users graph. Limit figures come only from fields already on a loaded Staff
 * entity. The save methods change entities and call SaveChanges at once, so the entity passed in
 * must be tracked by this same context for the change to persist.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Dtos.Staff;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;

namespace telmeRex.MSSQL.Repositories;

public class StaffRepository(CoreDbContext context) : IStaffRepository
{
    private readonly CoreDbContext _context = context;

    /// <summary>
    /// Builds the base staff query. With include set, it also loads the client with its city,
    /// accounts and groups, delivery addresses and allowed catering points, plus binding cards and
    /// users with their roles. AsSplitQuery runs these as separate SQL statements instead of one
    /// wide join across several collections.
    /// </summary>
    private IQueryable<Staff> Query(bool include)
    {
        var staff = _context.Staff.AsQueryable();
        if (include)
        {
            staff = staff
                .Include(s => s.Client).ThenInclude(c => c.City)
                .Include(s => s.Client).ThenInclude(c => c.ClientAccounts).ThenInclude(a => a.ClientGroup)
                .Include(s => s.Client).ThenInclude(c => c.DeliveryAddresses)
                .Include(s => s.Client).ThenInclude(c => c.AllowedCateringPointClients).ThenInclude(a => a.CateringPoint)
                .Include(s => s.Client).ThenInclude(c => c.AllowedCateringPointClients).ThenInclude(a => a.AllowedRestaurantsGroup)
                .Include(s => s.BindingCards)
                .Include(s => s.Users).ThenInclude(u => u.User_Role)
                .AsSplitQuery();
        }

        return staff;
    }

    /// <summary>
    /// Loads only the Staff row with no related data; returns null when the id does not exist.
    /// </summary>
    public Staff GetStaff(int staffId)
    {
        return _context.Staff.FirstOrDefault(s => s.Id == staffId);
    }

    public Staff GetStaffInclude(int staffId)
    {
        return Query(true).FirstOrDefault(s => s.Id == staffId);
    }

    /// <summary>
    /// The trackChanges flag is handed to Query as its include switch. Only users that are not
    /// soft-deleted count as a match.
    /// </summary>
    public Staff GetStaffByUserName(string userName, bool trackChanges)
    {
        return Query(trackChanges).FirstOrDefault(s => s.Users.Any(u => u.Name == userName && !u.IsDeleted));
    }

    /// <summary>
    /// Unlike the name lookup, users marked deleted still match here.
    /// </summary>
    public Staff GetStaffByUserId(int userId, bool include)
    {
        return Query(include).FirstOrDefault(s => s.Users.Any(u => u.Id == userId));
    }

    /// <summary>
    /// Resolves the card to its staff id first, then loads the full graph; the result is null when
    /// the card is missing, deleted or bound to no staff.
    /// </summary>
    public Staff GetStaffByCardId(long cardId)
    {
        var staffId = _context.Cards.Where(c => c.Id == cardId && !c.IsDeleted).Select(c => c.StaffId).FirstOrDefault();
        return staffId == null ? null : GetStaffInclude(staffId.Value);
    }

    public Task<Staff> GetStaffByNewUserIdAsync(Guid newUserId, bool include)
    {
        return Query(include).FirstOrDefaultAsync(s => s.NewUserId == newUserId);
    }

    /// <summary>
    /// Delegates to GetCurrentLimitSums and discards its breakdown.
    /// </summary>
    public decimal GetCurrentLimit(Staff staff, DateTime dateUtc)
    {
        return GetCurrentLimitSums(staff, out _, out _, out _, out _);
    }

    /// <summary>
    /// The limit is the larger of MaxBalance and Compensation plus AccumulatedCompensationSum:
    /// MaxBalance 500, Compensation 300 and accumulated 100 give max(500, 400) = 500. The
    /// organisational limit is null unless MaxBalance is positive, while the balance limit is
    /// reported even when zero or negative.
    /// </summary>
    public decimal GetCurrentLimitSums(Staff staff, out decimal compensationLimit, out decimal balanceLimit, out decimal? privateLimit, out decimal? organisationalLimit)
    {
        compensationLimit = staff.Compensation;
        balanceLimit = staff.MaxBalance;
        privateLimit = staff.FizikLimit;
        organisationalLimit = staff.MaxBalance > 0 ? staff.MaxBalance : null;
        return Math.Max(balanceLimit, compensationLimit + staff.AccumulatedCompensationSum);
    }

    public Vacation GetCurrentVacation(int staffId, DateTime date)
    {
        // Both ends are inclusive, so a vacation ending on the given date still matches; if
        // several overlap, whichever the database returns first is used.
        return _context.Vacations.FirstOrDefault(v => v.StaffId == staffId && v.DateFrom <= date && v.DateTo >= date);
    }

    public IEnumerable<Vacation> GetIntersectedVacationRecords(int staffId, DateTime start, DateTime end)
    {
        // Keeps vacations overlapping the half-open range from start to end: one starting exactly
        // at end is excluded, one ending exactly at start is kept. The list is materialised and
        // sorted by start date.
        return _context.Vacations.Where(v => v.StaffId == staffId && v.DateFrom < end && v.DateTo >= start).OrderBy(v => v.DateFrom).ToList();
    }

    public Task<List<CompensationRule>> GetCompensationRulesAsync(int staffId, DateTime dateUtc, bool includeCateringPoints = false)
    {
        // A rule applies when it starts at or before dateUtc and either has no end or ends after
        // it, so the end date is exclusive.
        var rules = _context.CompensationRules.Where(r => r.StaffId == staffId && r.DateFromUtc <= dateUtc && (r.DateToUtc == null || r.DateToUtc > dateUtc));
        if (includeCateringPoints)
        {
            rules = rules.Include(r => r.CateringPoints);
        }

        // Sorted by TimeFrom so callers can walk the rules in time-of-day order.
        return rules.OrderBy(r => r.TimeFrom).ToListAsync();
    }

    /// <summary>
    /// Writes onto the entity passed in; nothing persists unless that entity is tracked by this
    /// context.
    /// </summary>
    public void SaveBase(Staff staff, string homeAddress, string phone, string email, int userId, DateTime dateUtc, string cityName)
    {
        staff.HomeAddress = homeAddress;
        staff.Phone = phone;
        staff.Email = email;
        staff.CityName = cityName;
        staff.UpdatedBy = userId;
        staff.DateUpdatedUtc = dateUtc;
        _context.SaveChanges();
    }

    public void SavePhone(int staffId, string phone, int userId)
    {
        // There is no null check, so an unknown staff id fails on the first assignment below.
        var staff = GetStaff(staffId);
        staff.Phone = phone;
        staff.UpdatedBy = userId;
        staff.DateUpdatedUtc = DateTime.UtcNow;
        _context.SaveChanges();
    }

    public Task<StaffWithClient> GetStaffWithClientByUserNameAsync(string userName, bool trackChanges)
    {
        // Projects only the fields StaffWithClient needs plus the client entity, matching on a
        // non-deleted user name as GetStaffByUserName does.
        return _context.Staff
            .Where(s => s.Users.Any(u => u.Name == userName && !u.IsDeleted))
            .Select(s => new StaffWithClient { Id = s.Id, IsMultiCompensation = s.IsMultiCompensation, СhargeOnWeekends = s.СhargeOnWeekends, Client = s.Client })
            .FirstOrDefaultAsync();
    }

    public IEnumerable<Charge> GetChargesReport(int staffId, DateTime startUtc, DateTime endUtc)
    {
        // Start is inclusive and end exclusive, so back-to-back periods never count the same
        // charge twice.
        return _context.Charges.Where(c => c.StaffId == staffId && c.DateTimeUtc >= startUtc && c.DateTimeUtc < endUtc).OrderBy(c => c.DateTimeUtc).ToList();
    }
}

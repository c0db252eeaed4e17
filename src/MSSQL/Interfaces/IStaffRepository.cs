/*
 * Declares staff lookups by staff id, user name, user id, card id and new user GUID. It also
 * declares limit, vacation and compensation-rule queries and profile saves.
 */
using telmeRex.MSSQL.Dtos.Staff;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;

namespace telmeRex.MSSQL.Interfaces;

public interface IStaffRepository
{
    Staff GetStaff(int staffId);
    Staff GetStaffInclude(int staffId);
    Staff GetStaffByUserName(string userName, bool trackChanges);
    Staff GetStaffByUserId(int userId, bool include);
    Staff GetStaffByCardId(long cardId);
    Task<StaffWithClient> GetStaffWithClientByUserNameAsync(string userName, bool trackChanges);
    /// <summary>
    /// ApiCoreWrapper calls this with include set to true and treats a null result as no staff.
    /// </summary>
    Task<Staff> GetStaffByNewUserIdAsync(Guid newUserId, bool include);
    decimal GetCurrentLimit(Staff staff, DateTime dateUtc);
    /// <summary>
    /// Returns one decimal directly and four more through out parameters; privateLimit and
    /// organisationalLimit may come back null.
    /// </summary>
    decimal GetCurrentLimitSums(Staff staff, out decimal compensationLimit, out decimal balanceLimit, out decimal? privateLimit, out decimal? organisationalLimit);
    Vacation GetCurrentVacation(int staffId, DateTime date);
    IEnumerable<Vacation> GetIntersectedVacationRecords(int staffId, DateTime start, DateTime end);
    Task<List<CompensationRule>> GetCompensationRulesAsync(int staffId, DateTime dateUtc, bool includeCateringPoints = false);
    void SaveBase(Staff staff, string homeAddress, string phone, string email, int userId, DateTime dateUtc, string cityName);
    void SavePhone(int staffId, string phone, int userId);
}

using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Interfaces;

public interface IDayOffCalendarRepository
{
    bool IsDayOff(DateTime date);
}

public interface IUserPushTokenRepository
{
    Task<UserPushToken> SaveTokenAsync(int userId, string fcmToken, string deviceId, string deviceInfo);
    Task DeleteTokenAsync(int userId, string fcmToken);
    Task<IEnumerable<UserPushTokenDto>> GetTokensAsync(int userId);
}

public interface ICateringPointCoreRepository
{
    Task<int> GetOldIdAsync(Guid newId);
}

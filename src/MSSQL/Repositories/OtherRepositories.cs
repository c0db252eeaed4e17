/*
 * Four small repositories over one context: order lookups by id or closed-order id, a day-off
 * check that prefers the calendar table over the weekend rule, and push-token storage keyed by
 * user and token.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class OrderStaffRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    public Task<OrderStaff> GetOrderByIdAsync(int orderId)
    {
        // Does not include Dishes, unlike the synchronous lookups below.
        return _context.OrderStaff.FirstOrDefaultAsync(o => o.Id == orderId);
    }

    public OrderStaff GetOrderById(int orderId)
    {
        return _context.OrderStaff.Include(o => o.Dishes).FirstOrDefault(o => o.Id == orderId);
    }

    public OrderStaff GetOrderByClosedOrderId(Guid closedOrderId)
    {
        return _context.OrderStaff.Include(o => o.Dishes).FirstOrDefault(o => o.ClosedOrderId == closedOrderId);
    }
}

public class DayOffCalendarRepository(CoreDbContext context) : IDayOffCalendarRepository
{
    private readonly CoreDbContext _context = context;

    public bool IsDayOff(DateTime date)
    {
        // The time of day is dropped so any moment on a date matches that date's calendar row.
        var day = date.Date;
        var record = _context.DayOffCalendar.FirstOrDefault(d => d.Date == day);
        // A calendar row decides when present, so a Saturday stored with IsDayOff false is a
        // working day; without a row, Saturday and Sunday are days off.
        return record?.IsDayOff ?? day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
    }

    public async Task<bool> IsDayOffAsync(DateTime date)
    {
        var day = date.Date;
        var record = await _context.DayOffCalendar.FirstOrDefaultAsync(d => d.Date == day);
        return record?.IsDayOff ?? day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
    }
}

public class UserPushTokenRepository(CoreDbContext context) : IUserPushTokenRepository
{
    private readonly CoreDbContext _context = context;

    public async Task<UserPushToken> SaveTokenAsync(int userId, string fcmToken, string deviceId, string deviceInfo)
    {
        // Upsert keyed on user and token: an existing pair only gets its device fields refreshed.
        var token = await _context.UserPushTokens.FirstOrDefaultAsync(t => t.UserId == userId && t.FcmToken == fcmToken);
        if (token == null)
        {
            token = new UserPushToken { UserId = userId, FcmToken = fcmToken };
            _context.UserPushTokens.Add(token);
        }

        token.DeviceId = deviceId;
        token.DeviceInfo = deviceInfo;
        await _context.SaveChangesAsync();
        return token;
    }

    public async Task DeleteTokenAsync(int userId, string fcmToken)
    {
        // Removes every row with this pair, duplicates included; with no match the save has
        // nothing to do.
        var tokens = await _context.UserPushTokens.Where(t => t.UserId == userId && t.FcmToken == fcmToken).ToListAsync();
        _context.UserPushTokens.RemoveRange(tokens);
        await _context.SaveChangesAsync();
    }

    public async Task<IEnumerable<UserPushTokenDto>> GetTokensAsync(int userId)
    {
        // Ordered by Id for a stable order.
        return await _context.UserPushTokens
            .Where(t => t.UserId == userId)
            .OrderBy(t => t.Id)
            .Select(t => new UserPushTokenDto { Id = t.Id, FCMToken = t.FcmToken, DeviceId = t.DeviceId, DeviceInfo = t.DeviceInfo })
            .ToListAsync();
    }
}

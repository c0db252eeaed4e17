/*
 * Entity shapes for application users, their roles through User_Role link rows, and the push
 * tokens saved per user and device.
 */
namespace telmeRex.MSSQL.Models;

public class User
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int? StaffId { get; set; }
    public Staff Staff { get; set; }
    public bool IsDeleted { get; set; }
    public string Avatar { get; set; }
    public bool HasSeenOnBoarding { get; set; }
    public bool IsUserAgreementAccepted { get; set; }
    public bool IsNewUser { get; set; }
    public bool HasSeenMobileOnBoarding { get; set; }
    public bool LogEnable { get; set; }
    public short? NewPersonalAreaRating { get; set; }
    /// <summary>
    /// Starts as an empty list so role links can be added before the user is saved.
    /// </summary>
    public ICollection<User_Role> User_Role { get; set; } = new List<User_Role>();
}

public class Role
{
    public string Id { get; set; }
}

public class User_Role
{
    public int UserId { get; set; }
    public string RoleId { get; set; }
    public Role Role { get; set; }
}

public class UserPushToken
{
    public long Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// UserPushTokenRepository uses UserId plus FcmToken as the lookup key and updates device
    /// fields on an existing match.
    /// </summary>
    public string FcmToken { get; set; }
    public string DeviceId { get; set; }
    public string DeviceInfo { get; set; }
}

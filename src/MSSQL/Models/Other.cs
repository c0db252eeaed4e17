/*
 * Groups smaller core entities: vacations, a day-off calendar, notification templates, queued
 * emails with attachments, staff orders with their dishes, order status and type lookups, and
 * charges. OrderStaff is the only class here with behaviour; it sets its status and the editing
 * user together.
 */
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.MSSQL.Models;

public class Vacation
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    /// <summary>
    /// Unlike most dates in these models, these two carry no Utc suffix.
    /// </summary>
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
}

public class DayOffCalendar
{
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public bool IsDayOff { get; set; }
}

public class DicNotification
{
    /// <summary>
    /// CoreDbContext marks this id as never generated, so code supplies it.
    /// </summary>
    public int Id { get; set; }
    public string SubjectText { get; set; }
    public string MessageBody { get; set; }
}

public class EmailNotification
{
    public long Id { get; set; }
    public int? DicNotificationId { get; set; }
    public string Email { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public string WebsiteDomain { get; set; }
    public int? StaffId { get; set; }
    public int? OrderId { get; set; }
    public string CopyEmail { get; set; }
    public string HiddenCopyEmail { get; set; }
    public string ReplyTo { get; set; }
    public string FromEmail { get; set; }
    public string FromName { get; set; }
    public DateTime CreatedUtc { get; set; }
    public ICollection<EmailNotificationAttachment> Attachments { get; set; } = new List<EmailNotificationAttachment>();
}

public class EmailNotificationAttachment
{
    public long Id { get; set; }
    public long EmailNotificationId { get; set; }
    public string FileName { get; set; }
    public byte[] Content { get; set; }
}

/// <summary>
/// Record equality compares Content by reference, so two ActionFile values holding equal bytes in
/// separate arrays are not equal.
/// </summary>
public record ActionFile(string FileName, byte[] Content);

public class OrderStaff
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public Staff Staff { get; set; }
    public OrderDeliveryType OrderType { get; set; }
    public int StatusId { get; set; }
    public DicOrderStaffStatus Status { get; set; }
    public int TypeId { get; set; }
    public DicOrderType Type { get; set; }
    public int? CateringPointId { get; set; }
    public CateringPoint CateringPoint { get; set; }
    public long? TransactionId { get; set; }
    public Guid? ClosedOrderId { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime OrderTimeUtc { get; set; }
    public DateTime? EstimatedDeliveryOrderDateTimeUtc { get; set; }
    public DateTime? CommittedUtc { get; set; }
    public DateTime? UpdatedUtc { get; set; }
    public int? UpdatedBy { get; set; }
    public string DeliveryAddress { get; set; }
    public byte? Entrance { get; set; }
    public short? Floor { get; set; }
    public short? Apartment { get; set; }
    public decimal? Discount { get; set; }
    public ICollection<OrderStaffDish> Dishes { get; set; } = new List<OrderStaffDish>();

    /// <summary>
    /// Stores the enum's number as StatusId, which by convention is the foreign key to
    /// DicOrderStaffStatus, so each OrderStatus value needs a row with that id. UpdatedUtc is left
    /// unchanged.
    /// </summary>
    public void SetStatus(int userId, OrderStatus status)
    {
        StatusId = (int)status;
        UpdatedBy = userId;
    }
}

public class OrderStaffDish
{
    public int Id { get; set; }
    public int OrderStaffId { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Count is a decimal, so fractional quantities can be stored.
    /// </summary>
    public decimal Count { get; set; }
    public string Weight { get; set; }
    public decimal Price { get; set; }
}

public class DicOrderStaffStatus
{
    public int Id { get; set; }
}

public class DicOrderType
{
    public int Id { get; set; }

    /// <summary>
    /// Fixed numbers from 0 to 3 for DicOrderType. CoreDbContext marks that id as never generated,
    /// so rows can be inserted with exactly these values.
    /// </summary>
    public enum Values
    {
        Inhouse = 0,
        Delivery = 1,
        ClientServing = 2,
        Preorder = 3
    }
}

/// <summary>
/// Keeps three separate sums per staff member and time.
/// </summary>
public class Charge
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal OrganizationLimitSum { get; set; }
    public decimal ResetAccumulatedCompensationSum { get; set; }
}

using telmeRex.Shared.Enums;

namespace telmeRex.MSSQL.Models;

public class Vacation
{
    public int Id { get; set; }
    public int StaffId { get; set; }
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

public record ActionFile(string FileName, byte[] Content);

public enum OrderDeliveryType
{
    NotSet = 0,
    Delivery = 1,
    JoinDelivery = 2
}

public class OrderStaff
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public OrderDeliveryType OrderType { get; set; }
    public int StatusId { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? CommittedUtc { get; set; }
    public DateTime? UpdatedUtc { get; set; }
    public int? UpdatedBy { get; set; }

    public void SetStatus(int userId, OrderStatus status)
    {
        StatusId = (int)status;
        UpdatedBy = userId;
    }
}

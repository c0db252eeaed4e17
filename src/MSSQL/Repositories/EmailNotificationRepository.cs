/*
 * Stores outgoing email notifications: templates are looked up by id, and both add methods build
 * the same record through Build, add it and save at once, one synchronously and one asynchronously
 * with optional arguments.
 */
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class EmailNotificationRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    public DicNotification GetNotificationTemplate(int notificationId)
    {
        return _context.DicNotifications.FirstOrDefault(n => n.Id == notificationId);
    }

    public string GetMessageBody(int notificationId)
    {
        // Null when no template has this id.
        return GetNotificationTemplate(notificationId)?.MessageBody;
    }

    public EmailNotification AddNotification(int notificationId, string email, string body, string subject, string websiteDomain, Staff staff,
        int? orderId, string copyEmail, string hiddenCopyEmail, string replyTo, string fromEmail, string fromName, IEnumerable<ActionFile> files)
    {
        var notification = Build(notificationId, email, body, subject, websiteDomain, staff, orderId, copyEmail, hiddenCopyEmail, replyTo, fromEmail, fromName, files);
        _context.EmailNotifications.Add(notification);
        _context.SaveChanges();
        return notification;
    }

    public async Task<EmailNotification> CreateCommonNotificationAsync(string email, string body, string subject, string websiteDomain,
        Staff staff = null, int? notificationId = null, int? orderId = null, string copyEmail = null, string hiddenCopyEmail = null,
        string replyTo = null, string fromEmail = null, string fromName = null, IEnumerable<ActionFile> files = null)
    {
        // Unlike AddNotification, the template id may be null here, so a message can be stored
        // without a template.
        var notification = Build(notificationId, email, body, subject, websiteDomain, staff, orderId, copyEmail, hiddenCopyEmail, replyTo, fromEmail, fromName, files);
        _context.EmailNotifications.Add(notification);
        await _context.SaveChangesAsync();
        return notification;
    }

    private static EmailNotification Build(int? notificationId, string email, string body, string subject, string websiteDomain, Staff staff,
        int? orderId, string copyEmail, string hiddenCopyEmail, string replyTo, string fromEmail, string fromName, IEnumerable<ActionFile> files)
    {
        // StaffId is null when no staff member is given, CreatedUtc is the UTC time of building,
        // and a null files argument gives an empty attachment list rather than null.
        return new EmailNotification
        {
            DicNotificationId = notificationId,
            Email = email,
            Body = body,
            Subject = subject,
            WebsiteDomain = websiteDomain,
            StaffId = staff?.Id,
            OrderId = orderId,
            CopyEmail = copyEmail,
            HiddenCopyEmail = hiddenCopyEmail,
            ReplyTo = replyTo,
            FromEmail = fromEmail,
            FromName = fromName,
            CreatedUtc = DateTime.UtcNow,
            Attachments = files?.Select(f => new EmailNotificationAttachment { FileName = f.FileName, Content = f.Content }).ToList()
                ?? new List<EmailNotificationAttachment>()
        };
    }
}

/*
 * Queues cancellation emails for a staff order. The two public methods differ only in the
 * notification type they pass to the shared method. That method loads the staff and the email
 * template, fills in the customer name, weekday and order date in the staff's local time, and
 * queues the message to the staff's email. A second copy goes to the client's email when the order
 * was not placed by the staff's own first user account.
 */
using telmeRex.MSSQL;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Utils;
using System.Linq;
using System.Text;

namespace telmeRex.Services
{
    public class OrderNotificationService : Service
    {
        private readonly EmailNotificationRepository _emailNotificationRepository;
        private readonly StaffRepository _staffRepository;
        public OrderNotificationService(IServiceSettings serviceSettings, StaffRepository staffRepository, EmailNotificationRepository emailNotificationRepository) : base(serviceSettings)
        {
            _staffRepository = staffRepository;
            _emailNotificationRepository = emailNotificationRepository;
        }

        public void CreateCanceledOrderNotification(OrderStaff order)
        {
            CreateNotificationAboutCanceling(order, NotificationTypes.OrderCanceledByUser);
        }

        public void CreateNotificationBeforeCancel(OrderStaff order)
        {
            CreateNotificationAboutCanceling(order, NotificationTypes.OrderCanceledBeforeByUser);
        }

        private void CreateNotificationAboutCanceling(OrderStaff order, NotificationTypes type)
        {
            // Orders without a staff, or a staff without an email, produce no notification, not
            // even the client copy.
            if (order.StaffId == null)
            {
                return;
            }
            var staff = _staffRepository.GetStaff((int)order.StaffId);
            if (string.IsNullOrEmpty(staff.Email))
            {
                return;
            }
            var notification = _emailNotificationRepository.GetNotificationTemplate((int)type);
            var messageBody = new StringBuilder(_emailNotificationRepository.GetMessageBody(notification.Id));
            // The UTC order time is converted to the staff's local time before taking the date, so
            // a late-evening UTC order can fall on the next local day. "d" formats it as a short
            // date in the current culture.
            var orderDate = staff.ToLocal(order.OrderTimeUtc).Date;
            var dayOfWeek = Common.FirstCharToUpper(Convertion.GetRussianDayOfWeek(orderDate.DayOfWeek));
            var subj = notification.SubjectText.Replace("@DayOfWeek", dayOfWeek).Replace("@OrderDate", orderDate.ToString("d"));
            messageBody.Replace("@CustomerName", staff.FullName);
            messageBody.Replace("@DayOfWeek", dayOfWeek);
            messageBody.Replace("@OrderDate", orderDate.ToString("d"));
            _emailNotificationRepository.AddNotification((int)type, staff.Email, messageBody.ToString(), subj, ServiceSettings.WebsiteDomain, staff, null, null, order);

            // The client copy is sent when the order has no linked user or when it was created by
            // someone other than that first user, such as an administrator cancelling on the
            // staff's behalf.
            var user = order.Staff?.Users.FirstOrDefault();
            if (user is null || order.CreatedBy != user.Id)
            {
                if (!string.IsNullOrEmpty(staff.Client.Email))
                {
                    _emailNotificationRepository.AddNotification((int)type, staff.Client.Email, messageBody.ToString(), subj, ServiceSettings.WebsiteDomain, staff, null, null, order);
                }
            }
        }
    }
}

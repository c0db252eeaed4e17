/*
 * Reads and records in-app notifications for a user and queues outgoing email notifications. Most
 * public methods first resolve the user by name and stop with an exception when it is missing or
 * has no staff record. SaveVendingSupportMessage fills a template and decodes attachments, then
 * hands everything to AddEmailNotification, which applies access-area branding, resolves receiver
 * aliases and stores a ClientNotificationSend through the repository. The settings methods work
 * out which notification groups a staff's client may see, then read or toggle unsubscribe rows and
 * commit them through the unit of work.
 */
using telmeRex.MSSQL;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Notifications;
using telmeRex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace telmeRex.Services
{
    public class NotificationService : Service
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly NotificationRepository _notificationRepository;
        private readonly UserRepository _userRepository;
        private readonly VendingRepository _vendingRepository;
        private readonly AccessibleAreaRepository _accessibleAreaRepository;
        private readonly ClientRepository _clientRepository;

        public NotificationService(IServiceSettings serviceSettings, IUnitOfWork unitOfWork, UserRepository userRepository,
            NotificationRepository notificationRepository, VendingRepository vendingRepository, AccessibleAreaRepository accessibleAreaRepository,
            ClientRepository clientRepository) : base(serviceSettings)
        {
            _unitOfWork = unitOfWork;
            _userRepository = userRepository;
            _notificationRepository = notificationRepository;
            _vendingRepository = vendingRepository;
            _accessibleAreaRepository = accessibleAreaRepository;
            _clientRepository = clientRepository;
        }

        /// <summary>
        /// Produces one item per notification per delivery type: a notification with two delivery
        /// types yields two items with the same Id and different Type. The SelectMany is not
        /// materialized here, so the delivery-type lookups run only when the caller enumerates
        /// Notifications.
        /// </summary>
        public NotificationsModel GetNotifications(string username)
        {
            var user = _userRepository.GetUserByName(username);

            if (user == null)
            {
                throw new UserNullParameterException($"User {username} not found");
            }

            // Precondition: user.Staff and user.Staff.Client must be loaded, because the client
            // flags below are read without a null check.
            bool isCyleno = ServiceSettings.ClientRestrictionSettings.CylenoClientIds.Contains(user.Staff.ClientId);

            bool isDalromex = ServiceSettings.ClientRestrictionSettings.DalromexClientIds.Contains(user.Staff.ClientId);

            // ShowMoreTimes is true for any MaxSendNumber other than 1, including 0 or null-like
            // values the model might hold.
            var notifications = _notificationRepository.GetNotificationsForUser(user.Name, NDateTime.Now, 1)
                .SelectMany(n => _notificationRepository.GetDeliveryTypesByNotificationId(n.Id)
                .Select(type => new NotificationItemModel()
                {
                    Id = n.Id,
                    Description = n.Description,
                    Content = n.Content,
                    Type = type.Id,
                    ShowMoreTimes = n.MaxSendNumber != 1,
                    DateTimeUtc = n.CreatedUtc
                }));

            var result = new NotificationsModel()
            {
                ShowCylenoNotification = isCyleno,
                ShowDalromexNotification = isDalromex,
                ShowQuarantineNotification = user.Staff.Client.InQuarantine,
                Notifications = notifications
            };

            return result;
        }

        /// <summary>
        /// Records the read state with a UTC timestamp; isNotShowAgain is passed through for the
        /// repository to store with it.
        /// </summary>
        public void SetNotificationWasRead(string username, int notificationId, bool isNotShowAgain)
        {
            var user = _userRepository.GetUserByName(username);

            if (user == null)
            {
                throw new UserNullParameterException($"User {username} not found");
            }

            _notificationRepository.SetNotificationWasRead(notificationId, user.Id, isNotShowAgain, NDateTime.UtcNow);
        }

        public void SetNotificationWasShown(string username, int notificationId)
        {
            var user = _userRepository.GetUserByName(username);

            if (user == null)
            {
                throw new UserNullParameterException($"User {username} not found");
            }

            _notificationRepository.SetNotificationWasShown(notificationId, user.Id, NDateTime.UtcNow);
        }

        /// <summary>
        /// The checks run in order (user, staff link, notification type, template), and each
        /// failure throws before any text or attachment work is done.
        /// </summary>
        public void SaveVendingSupportMessage(string username, string vendingName, string vendingAddress, string comment, Vending.AttachmentModel[] attachments, NotificationTypes type)
        {
            var user = _userRepository.GetUserByName(username);

            if (user == null)
            {
                throw new UserNullParameterException($"User {username} not found");
            }

            if (user.StaffId == null)
            {
                throw new StaffNullParameterException($"Staff for user {username} not found");
            }

            var notificationType = _notificationRepository.GetNotificationType(type);

            if (notificationType == null)
            {
                // The numeric form of the enum is put in the message through GetHashCode rather
                // than its name.
                throw new ValidationParameterException($"Notification type {type.GetHashCode()} not found");
            }

            var templateText = _notificationRepository.GetNotificationTemplate(type);

            if (templateText == null)
            {
                throw new ValidationParameterException(
                    $"Notification template for notification type {type.GetHashCode()} not found");
            }
            
            // The free-text values come from the caller and are HTML-encoded before insertion,
            // while the staff edit link is built from the configured domain and the StaffId.
            var templateTextBuilder = new System.Text.StringBuilder(templateText);
            templateTextBuilder.Replace("@StaffEditLink",
                $"{ServiceSettings.WebsiteDomain}/Admin/Staff/Edit/{user.StaffId}");
            templateTextBuilder.Replace("@VendingDeviceName", System.Net.WebUtility.HtmlEncode(vendingName));
            templateTextBuilder.Replace("@VendingDeviceAddress", System.Net.WebUtility.HtmlEncode(vendingAddress));
            templateTextBuilder.Replace("@Comment", System.Net.WebUtility.HtmlEncode(comment));

            // Lazy projection: Base64 decoding happens only when AddEmailNotification enumerates
            // the attachments, so it is skipped when that method returns early. A name without a
            // dot gets an extension detected from the data, so "photo" becomes "photo." plus that
            // extension. attachments must not be null here.
            var attachments2 = attachments.Select(attachment =>
            {
                var filename = attachment.Name;

                if (!filename.Contains('.'))
                {
                    filename +=  "." + ImageHelper.GetFileExtension(attachment.Base64);
                }

                return new FileStore
                {
                    Bytes = Convert.FromBase64String(attachment.Base64),
                    Name = filename
                };
            });

            var supportMailAddress = ServiceSettings.NotificationSettings.SupportMail;

            // Passes both user.Staff and user so the access-area lookup can resolve branding and
            // the availability check can use the staff.
            AddEmailNotification(type, supportMailAddress, templateTextBuilder.ToString(), notificationType.SubjectText, user.Staff, attachments2, null, null, null, null, null,null, user);
        }
        
        /// <summary>
        /// Queues one email row rather than sending it. It returns silently when receiverEmail is
        /// null or empty, or when the repository reports the staff unavailable for this
        /// notification type. The optional entities serve two purposes: they pick the access area
        /// for branding and they are stored as foreign keys on the row.
        /// </summary>
        public void AddEmailNotification(
            NotificationTypes notificationTypeId, 
            string receiverEmail, 
            string text, 
            string subj, 
            Staff staff = null,
            IEnumerable<FileStore> attachments = null,
            AlfaOrders alfaOrder = null,
            Client client = null,
            OrderStaff orderStaff = null,
            PaymentOrder paymentOrder = null,
            SupportMessage supportMessage = null,
            CateringPoint cateringPoint = null,
            User user = null,
            string sender = "noreply@mailer.example",
            DateTime? sendingDate = default)
        {
            if (string.IsNullOrEmpty(receiverEmail))
            {
                return;
            }
            else if (!_notificationRepository.IsStaffAvailableForNotification(staff, notificationTypeId))
            {
                return;
            }

            var id = _accessibleAreaRepository.GetAccessibleAreaId(staff, alfaOrder, orderStaff, client, cateringPoint, user);
            // Only the first settings row is used. When there is none, every placeholder and alias
            // below falls back to the service settings or a fixed name.
            var settingValue = _accessibleAreaRepository.GetAccessibleAreaSettings(id).FirstOrDefault();

            text = text.Replace("@LogoLink", settingValue?.LogoLink ?? ServiceSettings.NotificationSettings.DefaultLogoLink);
            text = text.Replace("@Domain", settingValue?.Domain ?? ServiceSettings.WebsiteDomain);
            text = text.Replace("@SupportMail", settingValue?.SupportEmail ?? ServiceSettings.NotificationSettings.SupportMail);
            text = text.Replace("@Name", settingValue?.Name ?? "ОбедСервис");

            // Aliases match only when the whole receiver string equals the placeholder, so a list
            // that merely contains "@SupportEmail" is left unchanged.
            if (receiverEmail.Equals("@BeldelinEmail"))
            {
                receiverEmail = settingValue?.BeldelinEmail ?? ServiceSettings.NotificationSettings.BeldelinMail;
            }

            if (receiverEmail.Equals("@SupportEmail"))
            {
                receiverEmail = settingValue?.SupportEmail ?? ServiceSettings.NotificationSettings.SupportMail;
            }

            if (receiverEmail.Equals("@AccEmail"))
            {
                receiverEmail = settingValue?.AccEmail ?? ServiceSettings.NotificationSettings.AccMail;
            }

            // The sender is overridden only when the area defines its own no-reply address;
            // otherwise the parameter value, or its default, is kept.
            if (settingValue?.NoreplyEmail is not null)
            {
                sender = settingValue.NoreplyEmail;
            }

            // SendingDateUtc defaults to the current UTC time when no sendingDate is given, and
            // SentDateUtc is left null for the row being created.
            var clientNotificationSend = new ClientNotificationSend()
            {
                StaffId = staff?.Id,
                Sender = sender,
                Receiver = receiverEmail,
                NotificationId = (int)notificationTypeId,
                Text = text,
                SubjectText = subj,
                InitDateUtc = DateTime.UtcNow,
                SendingDateUtc = sendingDate ?? DateTime.UtcNow,
                SentDateUtc = null,
                AlfaOrderId = alfaOrder?.Id,
                ClientId = client?.Id,
                OrderStaffId = orderStaff?.Id,
                PaymentOrderId = paymentOrder?.Id,
                SupportMessageId = supportMessage?.Id,
                CateringPointId = cateringPoint?.Id
            };

            // A null attachment sequence is treated as empty, so no attachments are added.
            foreach (var attachment in attachments ?? new List<FileStore>())
            {
                clientNotificationSend.Attachments.Add(attachment);
            }


            _notificationRepository.AddEmailNotification(clientNotificationSend);
        }

        /// <summary>
        /// OtherNotifications is always allowed. OnlineOrderAbout is added only when delivery is
        /// allowed, DeliveryOrderCreator is not 1 and the client has a delivery point; that
        /// database check runs only if the first two conditions hold. AdvUpdateNotification is
        /// added when either card or QR payment is allowed. For example, a client with QR payment
        /// and no delivery gets two groups.
        /// </summary>
        public async Task<List<NotificationGroupType>> GetAllowNotificationGroupTypesAsync(Staff staff)
        {

            var allowedTypes = new List<NotificationGroupType>() { NotificationGroupType.OtherNotifications };

            if (staff.Client.IsDeliveryAllow && staff.Client.DeliveryOrderCreator != 1 && await _clientRepository.HasDeliveryPointAsync(staff.Client.Id))
            {
                allowedTypes.Add(NotificationGroupType.OnlineOrderAbout);
            }

            if (staff.Client.IsCardTelmeRexAllow || staff.Client.IsQRPaymentAllow)
            {
                allowedTypes.Add(NotificationGroupType.AdvUpdateNotification);
            }

            return allowedTypes;
        }

        public async Task<NotificationSettings> GetNotificationSettingsAsync(string userName)
        {
            var user = await _userRepository.GetUserByNameAsync(userName);
            // Assumes GetUserByNameAsync found the user; only the missing staff link is checked.
            if (user.StaffId == null)
            {
                throw new StaffNullParameterException($"Staff for user {userName} not found", "1");
            }
            var allowedGroupTypes = await GetAllowNotificationGroupTypesAsync(user.Staff);

            var notifications = await _notificationRepository.GetUnsubscribeNotificationsAsync(allowedGroupTypes);
            var unsubscribes = await _notificationRepository.GetUnsubscribesAsync(user.Staff.Id);
            // Notifications are grouped by GroupId, so every returned notification must have one.
            // Items are sorted by Priority within each group, each group is built with the staff's
            // unsubscribes, and the groups are ordered by their own Priority.
            return new NotificationSettings(notifications.GroupBy(n => n.GroupId.Value)
                .ToDictionary(g => g.Key, g => g.OrderBy(n => n.Priority).ToList())
                .Select(n => new NotificationGroup(n.Value, unsubscribes)).OrderBy(g => g.Priority).ToArray());
        }

        /// <summary>
        /// Applies the submitted subscribe flags as soft-deletable unsubscribe rows. The deleted
        /// rows are loaded too, so an earlier unsubscribe is revived instead of duplicated.
        /// </summary>
        public async Task UpdateNotificationSettingsAsync(NotificationItem[] notifications, string userName)
        {
            var user = await _userRepository.GetUserByNameAsync(userName);
            if (user.StaffId == null)
            {
                throw new StaffNullParameterException($"Staff for user {userName} not found", "1");
            }
            var oldUnsubscribes = await _notificationRepository.GetUnsubscribesWithDeletedAsync(user.Staff.Id);
            // A new row is created only for types marked unsubscribed that have no existing row at
            // all, whether deleted or not.
            var newUnsubscribes = notifications.Where(n => !n.IsSubscribed && oldUnsubscribes.All(un => un.NotificationTypeId != n.Type.GetHashCode()))
                .Select(n => new UnsubscribedNotification { NotificationTypeId = n.Type.GetHashCode(), StaffId = user.Staff.Id })
                .ToArray();
            // Existing rows are toggled in place. A subscribed type soft-deletes its active row,
            // and an unsubscribed type restores its deleted row; for example, a type unsubscribed
            // before, re-subscribed later and now unsubscribed again gets IsDeleted set back to
            // false.
            oldUnsubscribes.ForEach(old =>
            {
                if (!old.IsDeleted && notifications.Any(n => n.IsSubscribed && old.NotificationTypeId == n.Type.GetHashCode()))
                    old.IsDeleted = true;
                if (old.IsDeleted && notifications.Any(n => !n.IsSubscribed && old.NotificationTypeId == n.Type.GetHashCode()))
                    old.IsDeleted = false;
            }
            );
            await _notificationRepository.AddUnsubscribesAsync(newUnsubscribes);
            // A single commit follows both the in-place flag changes and the added rows.
            await _unitOfWork.CommitAsync();
        }
    }
}

/*
 * Turns operation report rows and related records into view models for a staff member's operation
 * history: a paged list of items and a detail view for one operation. Both entry points share
 * helpers that work out an order status, convert UTC times to the restaurant's time and build the
 * restaurant and delivery sub-models. A cancellation transaction or debt record belongs to an
 * operation when it matches the operation's transaction id. A matching cancellation forces the
 * Canceled status, and a matching debt sets HasDebt. Operation times go through the staff member's
 * ToLocal, while delivery times use the restaurant's hour offset.
 */
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.MSSQL.Dtos.Operations;
using telmeRex.MSSQL.Helpers;
using telmeRex.MSSQL.Models;
using telmeRex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telmeRex.Services.OperationsReport;

public static class OperationsReportBuilder
{
    /// <summary>
    /// Builds the detail view for one operation; the caller supplies the cancellation transaction
    /// and debt record already matched to it, or null when there are none.
    /// </summary>
    public static OperationDetailsModel BuildOperationDetails(
        OperationsReportDto operation,
        Transaction? cancellationTransaction,
        Staff staff,
        GetAlfaOrderDebtsResult alfaOrderDebt)
    {
        // The cancellation date is filled only when a cancellation exists and is shown in the
        // staff member's local time.
        DateTime? canceledOrderDate = cancellationTransaction == null
            ? null
            : staff.ToLocal(cancellationTransaction.DateCreatedUtc);
        return new OperationDetailsModel
        {
            Id = operation.Id,
            DateTimeLocal = staff.ToLocal(operation.DateTimeUtc),
            CanceledDateTimeLocal = canceledOrderDate,
            Sum = operation.Sum,
            OrderStatus = BuildOrderStatus(operation.OrderStaff, cancellationTransaction),
            HasDebt = alfaOrderDebt != null,
            Restaurant = operation.CateringPoint != null
                ? new RestaurantDetailsModel
                    {
                        Id = operation.CateringPoint.Id,
                        Name = operation.CateringPoint.Name,
                        Address = operation.CateringPoint.Address,
                        LegalEntity = operation.CateringPoint.LegalEntity,
                        Inn = operation.CateringPoint.Inn,
                        Ogrn = operation.CateringPoint.Ogrn
                    }
                : null,
            OrderDelivery = operation.OrderStaff != null
                ? new OrderDeliveryDetailsModel
                    {
                        Id = operation.OrderStaff.Id,
                        Number = operation.OrderStaff.Type.Id == (int)DicOrderType.Values.Inhouse
                            ? null
                            : operation.OrderStaff.Id,
                        DeliveryDateTimeLocal = ConvertToRestaurantDateTime(
                            operation.OrderStaff.EstimatedDeliveryOrderDateTimeUtc ??
                            operation.OrderStaff.OrderTimeUtc,
                            operation.CateringPoint?.TimeZone),
                        DeliveryAddress = operation.OrderStaff.Type.Id is (int)DicOrderType.Values.Delivery or (int)DicOrderType.Values.ClientServing
                            ? DeliveryAddressTextBuilder.Build(operation.OrderStaff.DeliveryAddress, operation.OrderStaff.Entrance, operation.OrderStaff.Floor, operation.OrderStaff.Apartment)
                            : null,
                        Items = operation.OrderStaff.Dishes.Select(dish => new OrderDetailsItemModel
                            {
                                Name = dish.Name,
                                Count = (int)dish.Count,
                                Description = dish.Weight,
                                Price = dish.Price
                            })
                            .ToArray(),
                        Discount = operation.OrderStaff.Discount ?? 0m
                    }
                : null,
            PaymentDetails = operation.Transaction == null
                ? null
                : new PaymentDetailsModel
                {
                    CompensationSum = operation.Transaction.CompensationSum,
                    PurseSum = operation.Transaction.PurseSum,
                    SurchargeSum = operation.Transaction.SurchargeSum,
                    IsPurseSumPaid = operation.Transaction.PurseSum != 0m
                }
        };
    }

    /// <summary>
    /// Builds one page of report items; totalCount is passed through unchanged, so it must be the
    /// count of all matching rows, not of this page.
    /// </summary>
    public static PagedList<OperationsReportItemModel> BuildOperationsReport(
        IEnumerable<telmeRex.MSSQL.Models.OperationsReport> operations,
        int totalCount,
        Transaction[] cancellationTransactions,
        Staff staff,
        string websiteDomain,
        IEnumerable<GetAlfaOrderDebtsResult> alfaOrderDebts)
    {
        // Keyed by the parent transaction id, so a lookup with an operation's own transaction id
        // finds the cancellation pointing at it. ToDictionary throws if two cancellations share a
        // parent or if any cancellation has no parent id.
        var cancellationTransactionsById = cancellationTransactions.ToDictionary(x => x.ParentTransactionId!.Value);
        // Also throws on duplicate transaction ids, so the caller must pass at most one debt
        // record per transaction.
        var alfaOrderDebtById = alfaOrderDebts.ToDictionary(x => x.TransactionId);

        return new PagedList<OperationsReportItemModel>(
            operations.Select(or =>
            {
                // Both stay null for operations without a transaction; TryGetValue also leaves
                // them null when no match exists.
                Transaction? cancellationTransaction = null;
                GetAlfaOrderDebtsResult? alfaOrderDebt = null;

                if (or.TransactionId != null)
                {
                    cancellationTransactionsById.TryGetValue(or.TransactionId.Value, out cancellationTransaction);
                    alfaOrderDebtById.TryGetValue(or.TransactionId.Value, out alfaOrderDebt);
                }

                // Converted before the sign check below, so a PartialCancel is treated exactly
                // like a Cancel.
                var operationType = ConvertForUi((OperationType)or.OperationType);

                return new OperationsReportItemModel
                {
                    DateTimeLocal = staff.ToLocal(or.DateTimeUtc),
                    OperationId = or.Id,
                    Type = operationType,
                    Sum = operationType is OperationType.Charge or OperationType.Debiting 
                        ? -or.Sum 
                        : or.Sum,
                    OrderStatus = BuildOrderStatus(or.OrderStaff, cancellationTransaction),
                    Restaurant = or.CateringPoint != null
                        ? new RestaurantItemModel
                        {
                            Name = or.CateringPoint.Name,
                            Logo = LogoPathBuilder.LogoPath(or.CateringPoint.LogoId, websiteDomain),
                            Phones = BuildPhones(or.CateringPoint),
                        }
                        : null,
                    OrderDelivery = or.OrderStaff != null
                        ? new OrderDeliveryItemModel
                        {
                            IsPossibleCancel = IsPossibleCancel(
                                or.OrderStaff.CommittedUtc,
                                or.OrderStaff.StatusId,
                                or.OrderStaff.OrderType),
                            OrderId = or.OrderStaff.Id,
                            DeliveryType = or.OrderStaff.OrderType,
                            OrderTimeUtc = or.OrderStaff.OrderTimeUtc,
                            DeliveryDateTimeLocal = ConvertToRestaurantDateTime(
                                or.OrderStaff.EstimatedDeliveryOrderDateTimeUtc ?? or.OrderStaff.OrderTimeUtc,
                                or.CateringPoint?.City.TimeZone)
                        }
                        : null,
                    HasDebt = alfaOrderDebt != null
                };
            }),
            totalCount,
            0);
    }

    /// <summary>
    /// Restaurant phone first, then the join-delivery phone; null or empty numbers are skipped, so
    /// the array may be empty.
    /// </summary>
    private static RestaurantPhoneModel[] BuildPhones(CateringPoint cateringPoint)
    {
        List<RestaurantPhoneModel> list = [];

        var restaurantPhone = cateringPoint.CateringPoint_TakeAway?.RestaurantPhone;
        if (!string.IsNullOrEmpty(restaurantPhone))
        {
            list.Add(new RestaurantPhoneModel
            {
                PhoneType = PhoneType.Restaurant,
                PhoneNumber = restaurantPhone
            });
        }

        if (!string.IsNullOrEmpty(cateringPoint.JoinDeliveryPhone))
        {
            list.Add(new RestaurantPhoneModel
            {
                PhoneType = PhoneType.JoinDelivery,
                PhoneNumber = cateringPoint.JoinDeliveryPhone
            });
        }

        return list.ToArray();
    }

    /// <summary>
    /// Treats timeZone as a whole-hour offset from UTC: 10:00 UTC with offset 3 becomes 13:00. The
    /// result is marked Local although it is the restaurant's clock time, not the server's.
    /// </summary>
    private static DateTime? ConvertToRestaurantDateTime(DateTime? dateTimeUtc, int? timeZone)
        => timeZone == null || dateTimeUtc == null
            ? null
            : DateTime.SpecifyKind(dateTimeUtc.Value.AddHours(timeZone.Value), DateTimeKind.Local);

    /// <summary>
    /// A cancellation transaction always wins over whatever status the order record holds.
    /// </summary>
    private static OrderStatus? BuildOrderStatus(
        OrderStaff? orderStaff,
        Transaction? cancellationTransaction)
    {
        if (cancellationTransaction != null)
        {
            return OrderStatus.Canceled;
        }

        if (orderStaff != null)
        {
            return BuildOrderStatus(
                orderStaff.Status,
                orderStaff.Type,
                orderStaff.OrderTimeUtc,
                orderStaff.EstimatedDeliveryOrderDateTimeUtc);
        }

        return null;
    }

    /// <summary>
    /// Same rules as the entity overload, applied to the DTO loaded for the detail view.
    /// </summary>
    private static OrderStatus? BuildOrderStatus(
        OrderStaffDto? orderStaff,
        Transaction? cancellationTransaction)
    {
        if (cancellationTransaction != null)
        {
            return OrderStatus.Canceled;
        }

        if (orderStaff != null)
        {
            return BuildOrderStatus(
                orderStaff.Status,
                orderStaff.Type,
                orderStaff.OrderTimeUtc,
                orderStaff.EstimatedDeliveryOrderDateTimeUtc);
        }

        return null;
    }
    
    private static OrderStatus? BuildOrderStatus(
        DicOrderStaffStatus orderStatus,
        DicOrderType orderType,
        DateTime orderTimeUtc,
        DateTime? estimatedDeliveryOrderDateTimeUtc)
    {
        // A Canceled status is returned for every order type.
        var status = OrderStatusConverter.Convert(orderStatus);
        if (status == OrderStatus.Canceled)
        {
            return status;
        }

        if (status == OrderStatus.Complete)
        {
            // Completed orders stop showing a status 30 minutes after the estimated delivery or
            // order time: with 12:00 UTC, the status disappears at 12:31 but still shows at 12:20.
            var endDateTime = estimatedDeliveryOrderDateTimeUtc ?? orderTimeUtc;
            var orderWasCompleted = DateTime.UtcNow > endDateTime.AddMinutes(30);
            if (orderWasCompleted)
            {
                return null;
            }
        }

        // Apart from cancellation, only Delivery and Preorder orders show a status; other types
        // get null.
        var statusFormOrderTypeConditions = orderType.Id is (int)DicOrderType.Values.Delivery or (int)DicOrderType.Values.Preorder;
        return statusFormOrderTypeConditions ? status : null;
    }

    /// <summary>
    /// Only orders still in status 0 can be cancelled.
    /// </summary>
    private static bool IsPossibleCancel(DateTime? committedUtc, byte statusId, OrderDeliveryType orderType)
    {
        const byte acceptedStatus = 0;
        if (statusId != acceptedStatus)
        {
            return false;
        }

        // Other order types can be cancelled at any point while in status 0. Delivery and Preorder
        // orders can be cancelled only until they get a commit time.
        var isDelivery = orderType is OrderDeliveryType.Delivery or OrderDeliveryType.Preorder;
        return !isDelivery || committedUtc == null;
    }

    /// <summary>
    /// PartialCancel is shown to the user as Cancel; every other type passes through unchanged.
    /// </summary>
    private static OperationType ConvertForUi(OperationType operationType)
    {
        return operationType switch
        {
            OperationType.PartialCancel => OperationType.Cancel,
            _ => operationType
        };
    }
}

/*
 * Maps an Order entity and its related data to the customer, restaurant and payment DTOs. Each
 * customer-facing mapping copies the same core fields and builds the status block by casting the
 * stored integer status to OrderState and taking its enum description. The mappings differ in
 * which navigation properties they read, so callers must load Restaurant, Zone, positions and
 * dishes to match the method they call. The payment overloads add a minimum order sum and, where a
 * response is given, figures from a payment check.
 */
using telmeRex.API.Shared.Models;
using telmeRex.API.Shared.Models.Payments;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.Models.Order.Restaurant;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Extensions;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Преобразование модели заказа (таблица в базе данных) в Dto-модели
    /// </summary>
    public static class OrderExtensions
    {
        /// <summary>
        /// Reads Restaurant, Zone, OrderPositions and each position's Dish, all of which must be
        /// available; Zone is used without a null check, so an order without a zone throws here.
        /// </summary>
        public static CustomerOrderDto ConvertToOrderDto(this Order order)
        {
            // Positions skips soft-deleted entries and is a deferred LINQ query, so it runs when
            // the DTO is enumerated, for example during serialization, not when this method
            // returns.
            return new CustomerOrderDto
            {
                Id = order.Id,
                GroupId = order.GroupId,
                Date = order.Date,
                Address = order.Address,
                Restaurant = new CustomerRestaurantOrderDto
                {
                    Id = order.Restaurant.Id,
                    Title = order.Restaurant.Title
                },
                OrderStatus = new CustomerOrderStatusOrderDto
                {
                    Status = order.Status,
                    Message = ((OrderState)order.Status).GetEnumDescription()
                },
                DeliveryTime = order.Zone.DeliveryTime,
                Positions = order.OrderPositions.Where(op => !op.IsDeleted).Select(op => new CustomerOrderPositionItem
                {
                    Id = op.Id,
                    DishId = op.DishId,
                    Title = op.Dish.Title,
                    Price = op.Price,
                    Count = op.Count
                }),
                IsTakeAway = order.IsTakeAway,
                CreatedAt = order.CreatedAt,
                UpdatedAt = order.UpdatedAt,
                IsDeleted = order.IsDeleted,
                AddressDetails = order.AddressDetails
            };
        }
        
        /// <summary>
        /// Same shape as the overload above, but the restaurant and the position list come from the
        /// caller instead of the entity's navigation properties; only Zone is still read from the
        /// order, and positions are passed through without filtering.
        /// </summary>
        public static CustomerOrderDto ConvertToOrderDto(this Order order, CommonRestaurantDto restaurantDto, IEnumerable<CustomerOrderPositionItem> positions)
        {
            return new CustomerOrderDto
            {
                Id = order.Id,
                GroupId = order.GroupId,
                Date = order.Date,
                Address = order.Address,
                Restaurant = new CustomerRestaurantOrderDto
                {
                    Id = restaurantDto.Id,
                    Title = restaurantDto.Title
                },
                OrderStatus = new CustomerOrderStatusOrderDto
                {
                    Status  = order.Status,
                    Message = ((OrderState)order.Status).GetEnumDescription()
                },
                IsTakeAway = order.IsTakeAway,
                DeliveryTime = order.Zone.DeliveryTime,
                Positions = positions,
                CreatedAt = order.CreatedAt,
                UpdatedAt = order.UpdatedAt,
                IsDeleted = order.IsDeleted,
                AddressDetails = order.AddressDetails
            };
        }
        
        /// <summary>
        /// A lighter customer view without delivery time, positions or address details, so only
        /// Restaurant needs to be loaded.
        /// </summary>
        public static CustomerOrderBaseDto ConvertToOrderBaseDto(this Order order)
        {
            return new CustomerOrderBaseDto
            {
                Id = order.Id,
                GroupId = order.GroupId,
                Date = order.Date,
                Address = order.Address,
                Restaurant = new CustomerRestaurantOrderDto
                {
                    Id = order.Restaurant.Id,
                    Title = order.Restaurant.Title
                },
                OrderStatus = new CustomerOrderStatusOrderDto
                {
                    Status = order.Status,
                    Message = ((OrderState)order.Status).GetEnumDescription()
                },
                IsTakeAway = order.IsTakeAway,
                CreatedAt = order.CreatedAt,
                UpdatedAt = order.UpdatedAt,
                IsDeleted = order.IsDeleted
            };
        }
        
        /// <summary>
        /// A flat view for the restaurant side: no navigation properties are read, the raw status
        /// is copied without its description, and the customer id, phone and comment are included.
        /// </summary>
        public static RestaurantOrderDto ConvertToRestaurantOrderDto(this Order order)
        {
            return new RestaurantOrderDto
            {
                Id = order.Id,
                GroupId = order.GroupId,
                CustomerId = order.CustomerId,
                Phone = order.Phone,
                Status = order.Status,
                Date = order.Date,
                Address = order.Address,
                Comment = order.Comment
            };
        }
        
        /// <summary>
        /// Преобразование модели заказа (таблица в базе данных) в Dto-модель заказа для ответа на запрос по платежу
        /// </summary>        
        public static CustomerOrderPaymentDetails ConvertToOrderPaymentDto(this Order order, string extendedCode, string message)
        {
            // MinOrderSum parses as IsTakeAway ? (takeaway minimum ?? 0) : (zone minimum ?? 0),
            // since ?? binds tighter than ?:. A takeaway order whose restaurant has no
            // TakeAwaySettings gets 0, and unlike ConvertToOrderDto a missing Zone also gives 0
            // instead of throwing.
            return new CustomerOrderPaymentDetails
            {
                Id = order.Id,
                GroupId = order.GroupId,
                Date = order.Date,
                Address = order.Address,
                Restaurant = new CustomerRestaurantOrderDto
                {
                    Id = order.Restaurant.Id,
                    Title = order.Restaurant.Title
                },
                OrderStatus = new CustomerOrderStatusOrderDto
                {
                    Status = order.Status,
                    Message = ((OrderState)order.Status).GetEnumDescription()
                },
                MinOrderSum = order.IsTakeAway ? order.Restaurant.TakeAwaySettings?.TakeAwayMinOrderSum ?? 0 : order.Zone?.MinOrderSum ?? 0,
                IsTakeAway = order.IsTakeAway,
                CreatedAt = order.CreatedAt,
                UpdatedAt = order.UpdatedAt,
                IsDeleted = order.IsDeleted,
                ExtendedCode = extendedCode,
                Message = message
            };
        }
        
        /// <summary>
        /// Преобразование модели заказа (таблица в базе данных) в Dto-модель заказа для ответа на запрос по платежу
        /// </summary>        
        public static CustomerOrderPaymentDetails ConvertToOrderPaymentDto(this Order order, ApiResultWrapper<PaymentOpportunityModel> response)
        {
            // Takes the message from response.Details, so Details must not be null; the overload
            // below fills in everything else.
            return order.ConvertToOrderPaymentDto(response, response.Details.Message);
        }
        
        /// <summary>
        /// Преобразование модели заказа (таблица в базе данных) в Dto-модель заказа для ответа на запрос по платежу
        /// </summary>
        public static CustomerOrderPaymentDetails ConvertToOrderPaymentDto(this Order order, ApiResultWrapper<PaymentOpportunityModel> response, string message)
        {
            // ExtendedCode comes from the response, while the message is the one passed in, so the
            // shown text may differ from Details.Message; sum, compensation, purse and the card
            // and debt flags are copied straight from response.Details.
            return new CustomerOrderPaymentDetails
            {
                Id = order.Id,
                GroupId = order.GroupId,
                Date = order.Date,
                Address = order.Address,
                Restaurant = new CustomerRestaurantOrderDto
                {
                    Id = order.Restaurant.Id,
                    Title = order.Restaurant.Title
                },
                OrderStatus = new CustomerOrderStatusOrderDto
                {
                    Status = order.Status,
                    Message = ((OrderState)order.Status).GetEnumDescription()
                },
                MinOrderSum = order.IsTakeAway ? order.Restaurant.TakeAwaySettings?.TakeAwayMinOrderSum ?? 0 : order.Zone?.MinOrderSum ?? 0,
                IsTakeAway = order.IsTakeAway,
                CreatedAt = order.CreatedAt,
                UpdatedAt = order.UpdatedAt,
                IsDeleted = order.IsDeleted,
                ExtendedCode = response.ExtendedCode,
                Message = message,
                Sum = response.Details.Sum,
                CompensationSum = response.Details.CompensationSum,
                PurseSum = response.Details.PurseSum,
                HasBindingCard = response.Details.HasBindingCard,
                IsAllowToBindCard = response.Details.IsAllowToBindCard,
                HasBankDebt = response.Details.HasBankDebt
            };
        }
    }
}

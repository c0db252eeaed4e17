/*
 * Base for order services, with lookups by numeric order id or by closed-order Guid; derived
 * classes supply the typed lookup.
 */
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using System;

namespace telmeRex.Services
{
    public abstract class OrderService : Service, IOrderService
    {
        protected readonly OrderStaffRepository OrderStaffRepository;

        protected abstract OrderStaff GetOrderById<TOrderStaff>(int id) where TOrderStaff : OrderStaff;

        public OrderService(IServiceSettings serviceSettings, OrderStaffRepository orderStaffRepository) : base(serviceSettings)
        {
            OrderStaffRepository = orderStaffRepository;
        }

        public OrderStaff GetClosedOrder(Guid closedOrderId)
        {
            return OrderStaffRepository.GetOrderByClosedOrderId(closedOrderId);
        }

        public OrderStaff GetOrderById(int id)
        {
            return OrderStaffRepository.GetOrderById(id);
        }

        /// <summary>
        /// A numeric string is looked up by order id. Guid parsing is tried only when int parsing
        /// fails, and then orderStaffId is 0. If the id lookup returns null, the closed-order
        /// lookup is tried. A string that is neither yields null.
        /// </summary>
        public OrderStaff GetOrderById(string id)
        {
            var closedOrderId = Guid.Empty;
            if (!int.TryParse(id, out var orderStaffId) && !Guid.TryParse(id, out closedOrderId))
            {
                return null;
            }

            return GetOrderById(orderStaffId) ?? GetClosedOrder(closedOrderId);
        }
    }
}

/*
 * Charges a staff member's outstanding debt orders to the card bound to their staff record.
 * RepayDebt returns without doing anything when the staff record or its bound card is missing.
 * Otherwise it charges each debt order for its amount in kopecks against the card's PAN and marks
 * as paid only the orders whose charge succeeded.
 */
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Utils;
using System.Net.Http;
using System.Transactions;
using telmeRex.MSSQL.Models;
using Microsoft.Extensions.Options;

namespace telmeRex.Services
{
    public class DebtOrdersService: Service
    {
        private readonly StaffRepository _staffRepository;
        private readonly AlfaRepository _alfaRepository;
        private readonly IAlfaAcquiringClient _alfaAcquiringClient;

        public DebtOrdersService(IServiceSettings serviceSettings, StaffRepository staffRepository, AlfaRepository alfaRepository,
            IAlfaAcquiringClient alfaAcquiringClient) : base(serviceSettings)
        {
            _staffRepository = staffRepository;
            _alfaRepository = alfaRepository;
            _alfaAcquiringClient = alfaAcquiringClient;
        }

        public void RepayDebt(int staffId)
        {
            var card = _staffRepository.GetStaffInclude(staffId)?.BindingStaffCard;
            if (card == null)
            {
                return;
            }

            // Both out values from GetDebtOrders are discarded. Only the sequence of orders is
            // used, filtered by the staff id and the SecondsDebitProceed setting.
            foreach (var order in _alfaRepository.GetDebtOrders(staffId, out _, out _, MSSQL.AlfaSettings.SecondsDebitProceed))
            {
                // A false result leaves the order unpaid, and the loop moves on to the next order.
                // An exception from Charge or SetPaid is not caught, so it ends the loop and skips
                // the remaining orders.
                if (_alfaAcquiringClient.Charge(order.Id, order.AmountKop, card.PAN))
                {
                    _alfaRepository.SetPaid(order);
                }
            }
        }
    }
}

/*
 * Narrows a restaurant list to those the staff member's client can pay at. It combines the
 * client's allowed payment methods with the user's QR and card filter choices.
 */
using System.Collections.Generic;
using System.Linq;
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Dtos.Staff;
using telmeRex.Services.Models.Filters;

namespace telmeRex.Services.Restaurants;

public static class RestaurantFilter
{
    // способ оплаты (на данный момент - по пользователям)
    // "Эл. Карта" / "Эл. Карта и QR-код" / "QR-код"
    public static IEnumerable<RestaurantListDto> FilterByPayment(IEnumerable<RestaurantListDto> restaurants, RestaurantListFilter filter, StaffWithClient staff)
    {
        bool allowByCardTelmeRex, allowQrPayment;
        // The user's QR and card choices count only when the client allows both methods; otherwise
        // the client's permissions alone decide.
        if (staff.Client.IsCardTelmeRexAllow && staff.Client.IsQRPaymentAllow)
        {
            var qr = filter.QrPayment.HasValue && filter.QrPayment.Value;
            var card = filter.CardPayment.HasValue && filter.CardPayment.Value;
            
            // A null or false value in both filter fields means no restriction, so both methods
            // stay allowed.
            if (qr == false && card == false)
            {
                allowByCardTelmeRex = true;
                allowQrPayment = true;
            }
            else
            {
                allowQrPayment = qr;
                allowByCardTelmeRex = card;
            }
        }
        else
        {
            allowByCardTelmeRex = staff.Client.IsCardTelmeRexAllow;
            allowQrPayment = staff.Client.IsQRPaymentAllow;
        }

        if (allowByCardTelmeRex && allowQrPayment)
        {
            // Если разрешены оба способа (Карта и QR), то показываем ресторан если он поддерживает любой из способов оплаты (ИЛИ)
            return restaurants.Where(x => x.QrPayment || x.CardPayment);
        }
        if (allowQrPayment)
        {
            return restaurants.Where(r => r.QrPayment);
        }
        // Reaching this point with card not allowed means neither method is allowed. For example,
        // a client with both flags off gets an empty list.
        if (!allowByCardTelmeRex)
        {
            return [];
        }
        
        // Only card payment is allowed at this point.
        return restaurants.Where(r => r.CardPayment);
    }
}

/*
 * Turns a staff member's client permission flags into product type codes as shorts, with a V3
 * variant that also appends the join-delivery product.
 */
using telmeRex.MSSQL.Models;
using telmeRex.Utils;

namespace telmeRex.MSSQL.Partial;

public static class StaffExtensions
{
    public static IEnumerable<short> GetProducts(this Staff staff)
    {
        // The Client navigation must already be loaded, because it is read without a null check.
        var client = staff.Client;
        var products = new List<CateringPointProductType>();
        if (client.IsDeliveryAllow)
        {
            // Delivery permission adds two products, so the result can hold more entries than the
            // number of flags set.
            products.Add(CateringPointProductType.Delivery);
            products.Add(CateringPointProductType.BreakfastDelivery);
        }
        if (client.IsTakeAwayAllow)
        {
            products.Add(CateringPointProductType.TakeAway);
        }
        if (client.IsVendingAllow)
        {
            products.Add(CateringPointProductType.Vending);
        }
        if (client.IsSnackBarAllow)
        {
            products.Add(CateringPointProductType.SnackBar);
        }
        if (client.IsLineCookAllow)
        {
            products.Add(CateringPointProductType.LineCook);
        }
        if (client.IsRationDeliveryAllow)
        {
            products.Add(CateringPointProductType.RationDelivery);
        }
        if (client.IsCardTelmeRexAllow)
        {
            products.Add(CateringPointProductType.Food);
        }
        if (client.IsQRPaymentAllow)
        {
            products.Add(CateringPointProductType.QrPayment);
        }

        return products.Select(p => (short)p).ToList();
    }

    public static IEnumerable<short> GetProducts_V3(this Staff staff)
    {
        // Builds on the base list, so JoinDelivery, when allowed, is the last entry.
        var products = staff.GetProducts().ToList();
        if (staff.Client.AllowJoinDelivery)
        {
            products.Add((short)CateringPointProductType.JoinDelivery);
        }

        return products;
    }
}

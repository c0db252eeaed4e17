/*
 * Declares order lookup, returning an OrderStaff for a string id.
 */
using telmeRex.MSSQL.Models;

namespace telmeRex.Services;

public interface IOrderService
{
    OrderStaff GetOrderById(string id);
}

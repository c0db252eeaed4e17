/*
 * Declares client lookup by integer id and a reset-date calculation in local time for a client.
 */
using telmeRex.MSSQL.Models;

namespace telmeRex.Services.Contracts;

public interface IClientService
{
    Client GetClient(int id);
    DateTime GetNextAccumulatedNextDateResetLocal(Client client, DateTime untilDateTimeLocal);
}

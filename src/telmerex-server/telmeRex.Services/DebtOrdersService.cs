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
        public DebtOrdersService(IServiceSettings serviceSettings) : base(serviceSettings) { }

        public void RepayDebt(int staffId)
        {
        }
    }
}

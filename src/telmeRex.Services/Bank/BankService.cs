/*
 * Extends the shared service base with bank settings; only derived classes can create instances,
 * through the protected constructor.
 */
using telmeRex.Services.Models;

namespace telmeRex.Services
{
    public class BankService : Service, IBankService
    {
        public IBankServiceSettings BankServiceSettings { get; }

        protected BankService(IBankServiceSettings bankServiceSettings, IServiceSettings serviceSettings) : base(serviceSettings)
        {
            BankServiceSettings = bankServiceSettings;
        }
    }
}

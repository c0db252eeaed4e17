/*
 * Exposes the general and bank-specific settings objects through read-only properties.
 */
using telmeRex.Services.Models;

namespace telmeRex.Services;

public interface IBankService
{
    IServiceSettings ServiceSettings { get; }
    IBankServiceSettings BankServiceSettings { get; }
}

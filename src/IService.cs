/*
 * Contract for services that expose their settings through one property.
 */
using telmeRex.Services.Models;

namespace telmeRex.Services;

public interface IService
{
    IServiceSettings ServiceSettings { get; }
}

/*
 * Base class that holds the service settings, set once by derived classes through the protected
 * constructor.
 */
using telmeRex.Services.Models;

namespace telmeRex.Services;

public class Service : IService
{
    public IServiceSettings ServiceSettings { get; }

    protected Service(IServiceSettings serviceSettings)
    {
        ServiceSettings = serviceSettings;
    }
}

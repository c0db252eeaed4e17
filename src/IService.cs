using telmeRex.Services.Models;

namespace telmeRex.Services;

public partial interface IService
{
    IServiceSettings ServiceSettings { get; }
}

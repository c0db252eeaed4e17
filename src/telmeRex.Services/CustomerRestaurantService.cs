/*
 * Serves restaurant listings and single-restaurant details to customers. Each request's filter
 * goes to the restaurant repository together with the caller's organisation id from the user
 * accessor and the current UTC time. The details lookup turns a missing result into a
 * ResultNullParameterException with code "0008".
 */
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using NetTopologySuite.Geometries;
using telmeRex.Utils;

namespace telmeRex.Services
{
    public class CustomerRestaurantService : ICustomerRestaurantService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IRestaurantRepository _restaurantRepository;
        private readonly IUserAccessor _userAccessor;

        public CustomerRestaurantService(IUnitOfWork unitOfWork, IRestaurantRepository restaurantRepository, IUserAccessor userAccessor)
        {
            _unitOfWork = unitOfWork;
            _restaurantRepository = restaurantRepository;
            _userAccessor = userAccessor;
        }
        
        public Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(CustomerRestaurantPageFilter filter)
        {
            return _restaurantRepository.GetRestaurantsAsync(filter, _userAccessor.GetOrganisationId(), DateTime.UtcNow);
        }

        public async Task<CustomerRestaurantDetailsDto> GetRestaurantDetailsAsync(Guid id, CustomerRestaurantDetailsFilter filter)
        {
            // Lng and Lat are read with the null-forgiving operator plus Value, so the filter must
            // carry both, or Nullable.Value throws InvalidOperationException. Point takes X first,
            // so longitude comes before latitude.
            var result = await _restaurantRepository.GetRestaurantDetailsAsync(id, 
                new Point(filter.Lng!.Value, filter.Lat!.Value), filter.DeliveryType, _userAccessor.GetOrganisationId(), DateTime.UtcNow);

            if (result == null)
            {
                throw new ResultNullParameterException("Restaurant not found", "0008");
            }

            return result;
        }
    }
}

/*
 * Looks up a device by serial number and maps the database row to the shared DeviceModel. The
 * row's IsQrPayment flag becomes IsQrPaymentActive, and IsDeleted is copied, so deleted devices
 * are still returned.
 */
using telmeRex.API.Shared.Models;
using telmeRex.MSSQL.Repositories;

namespace telmeRex.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly DeviceRepository _deviceRepository;

        public DeviceService(DeviceRepository deviceRepository)
        {
            _deviceRepository = deviceRepository;
        }

        public DeviceModel GetDevice(string serialNumber)
        {
            var sqlDevice = _deviceRepository.GetDevice(serialNumber);

            if (sqlDevice != null)
            {
                return new DeviceModel()
                {
                    Id = sqlDevice.Id,
                    SerialNumber = sqlDevice.SerialNumber,
                    IsQrPaymentActive = sqlDevice.IsQrPayment,
                    IsDeleted = sqlDevice.IsDeleted
                };
            }

            // Reached when the repository finds no device for the serial number, so callers must
            // handle a null model.
            return null;
        }
    }
}

using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Преобразование модели менеджера (таблица в базе данных) в Dto-модель
    /// </summary>
    public static class ManagerExtensions
    {
        /// <summary>
        /// Преобразование модели менеджера (таблица в базе данных) в Dto-модель
        /// </summary>
        public static AdminManagerDto ConvertToManagerDto(this Manager manager)
        {
            return new AdminManagerDto
            {
                Id = manager.Id,
                FirstName = manager.FirstName,
                LastName = manager.LastName,
                Roles = [manager.Role.ToString()]
            };
        }
    }
}

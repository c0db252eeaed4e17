/*
 * Contract that runs a migration described by MigrateRequest and reports a bool.
 */
using telmeRex.Models.Legacy;

namespace telmeRex.Services.Contracts
{
    public interface ILegacyMigrationService
    {
        Task<bool> MigrateAsync(MigrateRequest request);
    }
}

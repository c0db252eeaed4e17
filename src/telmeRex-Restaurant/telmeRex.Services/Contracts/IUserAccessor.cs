/*
 * Parameterless accessors for a user Guid and int id, a request id and an organisation id, plus a
 * role check by name.
 */
namespace telmeRex.Services.Contracts;

public interface IUserAccessor
{
    Guid GetUserGuid();
    int GetUserId();
    string GetRequestId();
    Guid GetOrganisationId();
    bool IsInRole(string role);
}

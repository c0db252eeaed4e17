namespace telmeRex.Services.Contracts;

public interface IUserAccessor
{
    Guid GetUserGuid();
    string GetRequestId();
    Guid GetOrganisationId();
    bool IsInRole(string role);
}

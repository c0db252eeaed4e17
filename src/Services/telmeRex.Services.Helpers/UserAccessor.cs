/*
 * Reads the current user's identity from the HTTP context supplied by the injected accessor. Claim
 * values are looked up by name and parsed into typed ids, and the request's trace identifier is
 * passed through unchanged. Role checks return false when there is no context.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using telmeRex.Services.Contracts;

namespace telmeRex.Services.Helpers
{
    /// <inheritdoc />
    public class UserAccessor : IUserAccessor
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public UserAccessor(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        /// <inheritdoc />
        public Guid GetUserGuid()
        {
            var userId = _httpContextAccessor.HttpContext?.User.FindFirstValue("UserId");
            // The value is null when there is no HTTP context or the claim is missing, and
            // Guid.Parse then throws. A value that is not a GUID throws FormatException.
            return Guid.Parse(userId!);
        }

        public int GetUserId()
        {
            var userId = _httpContextAccessor.HttpContext?.User.FindFirstValue("UserIntId");
            return int.Parse(userId!);
        }

        public string? GetRequestId()
        {
            return _httpContextAccessor.HttpContext?.TraceIdentifier;
        }

        public Guid GetOrganisationId()
        {
            var organisationId = _httpContextAccessor.HttpContext?.User.FindFirstValue("OrganisationId");
            return Guid.Parse(organisationId!);
        }

        public bool IsInRole(string role)
        {
            // The null-coalescing fallback means a call made outside a request reports false
            // instead of throwing.
            return _httpContextAccessor.HttpContext?.User.IsInRole(role) ?? false;
        }
    }
}

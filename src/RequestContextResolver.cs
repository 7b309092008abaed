/*
 * Fills the scoped per-request context from the authenticated principal. It sets the user id, name
 * and admin flag, the actor role, the identity key, the granted scopes and the projects those
 * scopes allow. For an unauthenticated request every field is cleared, so none keeps an earlier
 * value. The current-user object is preferred for the id and name, with the id, sub and username
 * claims as fallbacks.
 */
using System.Globalization;
using System.Security.Claims;
using AiTools.IdentityService.AuthorizationEntity;
using Microsoft.AspNetCore.Http;
using RedWood.Core.Abstractions.ContextProvider;
using RedWood.Core.Abstractions.Entity;
using RedWood.Core.DependencyInjection;

namespace AiTools.IdentityService.Authorization;

/// <summary>HTTP isteği JWT claim'lerinden IAM bağlamı.</summary>
[ScopedDependency(ServiceType = typeof(ICustomRequestContextResolver))]
public sealed class RequestContextResolver : ICustomRequestContextResolver
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly CurrentContextUser currentContextUser;
    private readonly AiToolsRequestContext aiToolsRequestContext;

    public RequestContextResolver(
        IHttpContextAccessor httpContextAccessor,
        CurrentContextUser currentContextUser,
        AiToolsRequestContext aiToolsRequestContext)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.currentContextUser = currentContextUser;
        this.aiToolsRequestContext = aiToolsRequestContext;
    }

    public Task Resolve()
    {
        var principal = httpContextAccessor.HttpContext?.User;
        if (principal?.Identity?.IsAuthenticated != true)
        {
            aiToolsRequestContext.User = null;
            aiToolsRequestContext.ActorRole = null;
            aiToolsRequestContext.IdentityKey = null;
            aiToolsRequestContext.Scopes = null;
            aiToolsRequestContext.AllowedProjects = null;
            return Task.CompletedTask;
        }

        var userIdRaw = currentContextUser.User?.UserId?.Trim();
        if (string.IsNullOrWhiteSpace(userIdRaw))
        {
            userIdRaw = principal.FindFirst(JwtKeyContainer.Id)?.Value ?? principal.FindFirst(JwtKeyContainer.Sub)?.Value;
        }

        // An id that is missing or not an integer leaves userId null; User is then set to null
        // rather than the request failing.
        long? userId = null;
        if (!string.IsNullOrWhiteSpace(userIdRaw) &&
            long.TryParse(userIdRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var uid))
        {
            userId = uid;
        }

        var username = currentContextUser.User?.UserName;
        if (string.IsNullOrWhiteSpace(username))
        {
            username = principal.FindFirst(JwtKeyContainer.Username)?.Value;
        }

        // The user is admin only when the is_admin claim equals "true", ignoring case. Gateway
        // principals carry no such claim, so they are never admin here.
        var isAdmin = string.Equals(
            principal.FindFirst(JwtKeyContainer.IsAdmin)?.Value,
            "true",
            StringComparison.OrdinalIgnoreCase);

        // Zero or negative ids are treated like a missing id.
        if (userId is > 0)
        {
            aiToolsRequestContext.User = new AiToolsUserInfo
            {
                Id = userId.Value,
                UserName = username,
                IsAdmin = isAdmin,
            };
        }
        else
        {
            aiToolsRequestContext.User = null;
        }

        aiToolsRequestContext.ActorRole = principal.FindFirst(GatewayHeaderAuthenticationDefaults.ActorRoleClaim)?.Value?.Trim();

        aiToolsRequestContext.IdentityKey = principal.FindFirst(GatewayHeaderAuthenticationDefaults.IdentityKeyClaim)?.Value?.Trim();

        // Merges the individual scope claims with the space-split scopes claim and removes
        // duplicates using ordinal comparison. Scope claims "a:r" plus a scopes value "a:r b:w"
        // give ["a:r", "b:w"], which also collapses the doubled values of a gateway principal.
        var granted = principal
            .FindAll("scope")
            .Select(c => c.Value?.Trim())
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v!)
            .Concat(
                principal.FindFirst(JwtKeyContainer.Scopes)?.Value?.Split(
                    ' ',
                    StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                ?? Array.Empty<string>())
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // An empty result is stored as null, but the allowed projects are still derived from the
        // empty array.
        aiToolsRequestContext.Scopes = granted.Length > 0 ? granted : null;

        aiToolsRequestContext.AllowedProjects = ScopeProjectAccess.DeriveAllowedProjects(granted);

        return Task.CompletedTask;
    }
}

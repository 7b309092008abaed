/*
 * Authorization filter that answers 401 when the request is unauthenticated or has no usable
 * numeric user id. It answers 403 when admin is required but the is_admin claim is not "true".
 * Endpoints whose metadata contains AllowAnonymous are skipped entirely.
 */
using System.Globalization;
using System.Security.Claims;
using AiTools.IdentityService.AuthorizationEntity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace AiTools.IdentityService.Authorization;

/// <summary>
/// ASP.NET MVC filtresi: Kullanıcının oturum açmış olduğunu ve istenirse yönetici olduğunu doğrular.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
public sealed class RequirePermissionAttribute : AuthorizeAttribute, IAsyncAuthorizationFilter
{
    public RequirePermissionAttribute(bool allowAuthenticated = false, bool requireAdmin = false)
    {
        AllowAuthenticated = allowAuthenticated;
        RequireAdmin = requireAdmin;
    }

    public bool AllowAuthenticated { get; }

    /// <summary>Yalnızca <c>is_admin</c> claim'i true olan oturumlar.</summary>
    public bool RequireAdmin { get; }

    public Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        // AllowAnonymous anywhere in the endpoint metadata wins, even over requireAdmin.
        if (context.ActionDescriptor.EndpointMetadata.Any(m => m is AllowAnonymousAttribute))
        {
            return Task.CompletedTask;
        }

        if (context.HttpContext.User.Identity?.IsAuthenticated != true)
        {
            context.Result = new UnauthorizedResult();
            return Task.CompletedTask;
        }

        var principal = context.HttpContext.User;
        // An id that fails to parse, or parses to zero, gives 401 even though the identity itself
        // is authenticated.
        if (!TryGetUserId(principal, out var userId) || userId == 0)
        {
            context.Result = new UnauthorizedResult();
            return Task.CompletedTask;
        }

        // The admin check answers Forbid (403) because the caller is already known. A gateway
        // principal has no is_admin claim, so it is always forbidden here.
        if (RequireAdmin)
        {
            if (!string.Equals(
                    principal.FindFirst(JwtKeyContainer.IsAdmin)?.Value,
                    "true",
                    StringComparison.OrdinalIgnoreCase))
            {
                context.Result = new ForbidResult();
                return Task.CompletedTask;
            }
        }

        return Task.CompletedTask;
    }

    private static bool TryGetUserId(ClaimsPrincipal principal, out long userId)
    {
        userId = 0;
        // A blank id claim falls back to sub. userId stays 0 when neither value parses, and the
        // caller treats that as a failure.
        var raw = principal.FindFirst(JwtKeyContainer.Id)?.Value;
        if (string.IsNullOrWhiteSpace(raw))
        {
            raw = principal.FindFirst(JwtKeyContainer.Sub)?.Value;
        }

        return !string.IsNullOrWhiteSpace(raw) &&
               long.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out userId);
    }
}

/*
 * Authorization filter that checks one "resource:action" scope for an action, optionally bound to
 * a project. After the authentication check, it parses the required scope and records it on the
 * per-request context. It then resolves the project and rejects any project outside the allowed
 * list. Access is granted only if some granted scope satisfies the resource and action for that
 * project, or for "*" when Global is set. Unauthenticated requests get 401, and every other
 * failure gets 403.
 */
using System.Security.Claims;
using AiTools.IdentityService.AuthorizationEntity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace AiTools.IdentityService.Authorization;

/// <summary>
/// REST aksiyonları için fine-grained scope denetimi.
///
/// <see cref="Scope"/> <c>"kaynak:eylem"</c> biçimindedir (örn. <c>"memory:read"</c>). Proje, rota veya
/// sorgu değerinden ya da izinli projelerden çözülür; <see cref="Global"/> ise proje bağımsız denetler.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
public sealed class RestRequiredScopeAttribute : AuthorizeAttribute, IAsyncAuthorizationFilter
{
    public RestRequiredScopeAttribute(string scope)
    {
        // Blank scopes throw when the attribute is constructed, and the stored value is trimmed.
        Scope = string.IsNullOrWhiteSpace(scope)
            ? throw new ArgumentException("scope zorunludur.", nameof(scope))
            : scope.Trim();
    }

    /// <summary>Beklenen scope string, örn. "memory:read".</summary>
    public string Scope { get; }

    /// <summary>Proje bağımsız (tüm projeler) denetim.</summary>
    public bool Global { get; set; }

    public Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        if (context.ActionDescriptor.EndpointMetadata.Any(m => m is AllowAnonymousAttribute))
        {
            return Task.CompletedTask;
        }

        var principal = context.HttpContext.User;

        if (principal.Identity?.IsAuthenticated != true)
        {
            context.Result = new UnauthorizedResult();
            return Task.CompletedTask;
        }

        // A malformed Scope such as "memory", "memory:" or "a:b:c" forbids every request instead
        // of throwing.
        if (!TryParseRequired(Scope, out var required))
        {
            context.Result = new ForbidResult();
            return Task.CompletedTask;
        }

        var requestContext = context.HttpContext.RequestServices.GetService<AiToolsRequestContext>();

        // The context is optional. When it is registered, it is marked as a non-MCP call and told
        // which resource and action this action needs.
        if (requestContext is not null)
        {
            requestContext.IsMcpCall = false;
            requestContext.DeclareRequiredScope(required.Resource, required.Action);
        }

        // Global skips project resolution, so neither the allowed-projects check nor a
        // project-specific match applies.
        var projectSlug = Global ? null : ResolveProjectSlug(context, requestContext);
        if (!string.IsNullOrWhiteSpace(projectSlug))
        {
            var allowedProjects = requestContext?.AllowedProjects;
            // A null AllowedProjects means no restriction; only a non-null list can forbid a
            // resolved project.
            if (allowedProjects != null && !ScopeProjectAccess.AllowsProject(allowedProjects, projectSlug))
            {
                context.Result = new ForbidResult();
                return Task.CompletedTask;
            }
        }

        var granted = ReadGrantedScopes(principal).ToArray();
        var requiredProject = Global ? "*" : projectSlug;
        // At least one granted scope must match, so a principal with no scopes is always
        // forbidden.
        if (!granted.Any(g => IsMatch(g, required, requiredProject)))
        {
            context.Result = new ForbidResult();
            return Task.CompletedTask;
        }

        return Task.CompletedTask;
    }

    private static string? ResolveProjectSlug(AuthorizationFilterContext context, AiToolsRequestContext? requestContext)
    {
        // Precedence is the "project" route value, then the query keys project, projectSlug and
        // project_slug in that order, then the allowed-projects list.
        if (context.RouteData.Values.TryGetValue("project", out var routeValue))
        {
            var fromRoute = routeValue?.ToString()?.Trim();
            if (!string.IsNullOrWhiteSpace(fromRoute))
            {
                return fromRoute;
            }
        }

        foreach (var key in new[] { "project", "projectSlug", "project_slug" })
        {
            var fromQuery = context.HttpContext.Request.Query[key].ToString().Trim();
            if (!string.IsNullOrWhiteSpace(fromQuery))
            {
                return fromQuery;
            }
        }

        var allowed = requestContext?.AllowedProjects;
        if (allowed != null && allowed.Count > 0)
        {
            // A wildcard in the allowed list leaves the project unresolved. Otherwise a single
            // allowed project is used: ["alpha"] gives "alpha", while ["alpha", "beta"] gives
            // null.
            if (allowed.Contains("*"))
            {
                return null;
            }

            if (allowed.Count == 1)
            {
                return allowed[0];
            }
        }

        return null;
    }

    private static bool TryParseRequired(string raw, out (string Resource, string Action) required)
    {
        required = default;
        // Parts are trimmed and empty parts dropped, so " memory : read " yields ("memory",
        // "read").
        var parts = raw.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return false;
        }

        required = (parts[0], parts[1]);
        return true;
    }

    private static bool IsMatch(string grantedScope, (string Resource, string Action) required, string? project)
    {
        // A granted scope the parser rejects just fails to match; it never fails the request on
        // its own.
        return ScopeMatch.TryParseGranted(grantedScope, out var parsed)
               && ScopeMatch.Satisfies(parsed, project, required.Resource, required.Action);
    }

    /// <summary>
    /// <c>scope</c> ve <c>scopes</c> claim'lerindeki izinleri tekilleştirerek döndürür; eski yönetişim
    /// scope'larının karşılıkları da eklenir.
    /// </summary>
    private static IEnumerable<string> ReadGrantedScopes(ClaimsPrincipal principal)
    {
        // One set removes duplicates across both claim types and across original and mapped
        // scopes.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var claimType in new[] { "scope", "scopes" })
        {
            foreach (var claim in principal.FindAll(claimType))
            {
                foreach (var scope in ExpandScopeClaimValue(claim.Value))
                {
                    if (seen.Add(scope))
                    {
                        yield return scope;
                    }

                    // The legacy mapping is tried for every split scope, even one already seen,
                    // but each mapped value is yielded at most once.
                    if (ScopeMatch.TryMapLegacyGovernance(scope, out var mapped) && seen.Add(mapped))
                    {
                        yield return mapped;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Claim değerini boşluk, virgül veya noktalı virgülle ayrılmış parçalara böler.
    /// </summary>
    private static IEnumerable<string> ExpandScopeClaimValue(string? value)
    {
        // A null or blank value yields nothing. "memory:read, project:write;x" splits into three
        // scopes once the empty piece after the comma is dropped.
        var v = value?.Trim() ?? string.Empty;
        if (v.Length == 0)
        {
            yield break;
        }

        foreach (var part in v.Split(
                     new[] { ' ', ',', ';' },
                     StringSplitOptions.RemoveEmptyEntries |
                     StringSplitOptions.TrimEntries))
        {
            yield return part;
        }
    }
}

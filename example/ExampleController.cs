/*
 * Serves four GET endpoints that sit behind ApiTokenAuth, each guarded by a different attribute.
 * /me returns the caller's request context, /admin needs an admin caller, and /memory and
 * /governance each declare the scope they require.
 */
using AiTools.IdentityService.Authorization;
using AiTools.IdentityService.AuthorizationEntity;
using Microsoft.AspNetCore.Mvc;

namespace AiTools.IdentityService.Example;

/// <summary>Her işi bir uç noktada gösteren örnek denetleyici.</summary>
[ApiTokenAuth]
public sealed class ExampleController : ControllerBase
{
    [HttpGet("/me")]
    [RequirePermission(allowAuthenticated: true)]
    public AiToolsRequestContext Me([FromServices] AiToolsRequestContext requestContext) => requestContext;

    [HttpGet("/admin")]
    [RequirePermission(requireAdmin: true)]
    public string Admin() => "yonetici";

    [HttpGet("/memory/{project?}")]
    [RestRequiredScope("memory:read")]
    public string Memory(string? project) => "memory:read " + (project ?? Request.Query["project"].ToString());

    [HttpGet("/governance")]
    [RestRequiredScope("governance:read", Global = true)]
    public string Governance() => "governance:read";
}

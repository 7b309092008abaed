using Microsoft.AspNetCore.Authorization;

namespace AiTools.IdentityService.Authorization;

/// <summary>
/// Yönetim paneli ve MCP sunucu-sunucu çağrısı için JWT (Bearer) veya Gateway başlık kimlik doğrulaması
/// (<c>X-User-Id</c>).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public sealed class ApiTokenAuthAttribute : AuthorizeAttribute
{
    /// <summary><c>JwtBearerDefaults.AuthenticationScheme</c></summary>
    internal const string JwtBearerSchemeName = "Bearer";

    public ApiTokenAuthAttribute()
    {
        // Both schemes are tried, so either a Bearer JWT or gateway headers carrying the shared
        // secret can authenticate the request.
        AuthenticationSchemes = $"{JwtBearerSchemeName},{GatewayHeaderAuthenticationDefaults.AuthenticationScheme}";
    }
}

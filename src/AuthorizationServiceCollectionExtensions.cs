/*
 * Registers the per-request context object as a scoped service and adds the gateway-header scheme
 * to an authentication builder. When no configure delegate is given, an empty one is passed
 * instead, so the scheme's options are left unchanged.
 */
using AiTools.IdentityService.AuthorizationEntity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace AiTools.IdentityService.Authorization;

public static class AuthorizationServiceCollectionExtensions
{
    public static IServiceCollection AddAiToolsAuthorizationFoundation(this IServiceCollection services)
    {
        services.AddScoped<AiToolsRequestContext>();
        return services;
    }

    public static AuthenticationBuilder AddAiToolsGatewayHeaderAuthentication(
        this AuthenticationBuilder builder,
        string scheme = GatewayHeaderAuthenticationDefaults.AuthenticationScheme,
        Action<GatewayHeaderAuthenticationOptions>? configure = null)
        => builder.AddScheme<GatewayHeaderAuthenticationOptions, GatewayHeaderAuthenticationHandler>(scheme, configure ?? (_ => { }));
}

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
        Action<AuthenticationSchemeOptions>? configure = null)
        => builder.AddScheme<AuthenticationSchemeOptions, GatewayHeaderAuthenticationHandler>(scheme, configure ?? (_ => { }));
}

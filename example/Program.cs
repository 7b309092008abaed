/*
 * Hosts the example server by binding JwtSettings, registering the authorization foundation and
 * the request context services, and accepting either JWT bearer tokens or gateway headers. After
 * authentication and authorization, an inline middleware resolves the request context before the
 * controllers run. /token issues one-hour access tokens from query parameters.
 */
using AiTools.IdentityService.Authorization;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using RedWood.Core.Abstractions.Authentication;
using RedWood.Core.Abstractions.ContextProvider;
using RedWood.Core.Abstractions.Exceptions;

// Örnek sunucu: kütüphaneyi çağıranın yapması gerekenleri yapar.
var builder = WebApplication.CreateBuilder(args);
var jwtSection = builder.Configuration.GetSection("JwtSettings");

builder.Services.Configure<JwtSettings>(jwtSection);
builder.Services.AddHttpContextAccessor();
builder.Services.AddAiToolsAuthorizationFoundation();
builder.Services.AddScoped<ITokenResolver, TokenResolver>();
builder.Services.AddScoped<CurrentContextUser>();
builder.Services.AddScoped<JwtTokenIssuer>();
builder.Services.AddScoped<ICustomRequestContextResolver, RequestContextResolver>();
builder.Services.AddControllers();

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        var jwt = jwtSection.Get<JwtSettings>()!;
        // Turning inbound mapping off keeps claim names such as id and scopes as issued, instead
        // of remapping them to long URI claim types.
        options.MapInboundClaims = false;
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = jwt.Issuer,
            ValidAudience = jwt.Audience,
            IssuerSigningKey = new SymmetricSecurityKey(JwtKeyBytes.Resolve(jwt.AccessTokenKey)),
        };
    })
    .AddAiToolsGatewayHeaderAuthentication(configure: options => builder.Configuration.GetSection("GatewayHeader").Bind(options));

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
// This sits after UseAuthentication so the resolver can read the signed-in user, and before
// MapControllers endpoints so handlers see the resolved context.
app.Use(async (context, next) =>
{
    await context.RequestServices.GetRequiredService<ICustomRequestContextResolver>().Resolve();
    await next();
});

// Every argument binds from the query string. A ServiceException becomes a 400 response carrying
// its code, which is how a short key shows up as auth.jwt.key_invalid.
app.MapPost("/token", (JwtTokenIssuer issuer, long userId, bool admin = false, string scopes = "", string? machineId = null, string actorRole = "") =>
{
    try
    {
        return Results.Text(issuer.IssueAccessJwt(userId, admin, scopes, TimeSpan.FromHours(1), machineId, actorRole: actorRole));
    }
    catch (ServiceException ex)
    {
        return Results.BadRequest(new { ex.Code, ex.Message });
    }
});
app.MapControllers();
app.Run();

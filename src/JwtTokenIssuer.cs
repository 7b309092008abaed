/*
 * Builds HMAC-SHA256 signed access tokens from the configured key, issuer and audience, after
 * checking that JWT is enabled and the key is long enough. The claims mirror what the gateway
 * handler produces, including sub, the identity key "user:<id>" and an optional actor role, so the
 * request-context resolver and the filters read both kinds of principal the same way.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using RedWood.Core.Abstractions.Authentication;
using RedWood.Core.Abstractions.Exceptions;
using RedWood.Core.DependencyInjection;

namespace AiTools.IdentityService.Authorization;

/// <summary>Yönetim paneli ve REST oturumu için erişim JWT'si.</summary>
[ScopedDependency]
public sealed class JwtTokenIssuer
{
    private const string SessionCategoryManual = "Manual";

    private readonly ITokenResolver tokenResolver;
    private readonly JwtSettings jwt;

    public JwtTokenIssuer(ITokenResolver tokenResolver, IOptions<JwtSettings> jwtOptions)
    {
        this.tokenResolver = tokenResolver;
        this.jwt = jwtOptions.Value;
    }

    /// <summary>
    /// Throws a bad-request service exception when JWT is disabled, the key is blank, or its UTF-8
    /// form is under 32 bytes (256 bits). A 31-character ASCII key fails, while 16 two-byte
    /// characters reach 32 bytes and pass.
    /// </summary>
    public void ValidateConfiguration()
    {
        if (!jwt.Enabled || string.IsNullOrWhiteSpace(jwt.AccessTokenKey))
        {
            throw ServiceException.BadRequestException("auth.jwt.disabled", "JWT yapilandirmasi eksik.");
        }

        if (JwtKeyBytes.Resolve(jwt.AccessTokenKey).Length < 32)
        {
            throw ServiceException.BadRequestException("auth.jwt.key_invalid", "Imza anahtari en az 256 bit olmalidir.");
        }
    }

    /// <param name="scopes">Boşlukla ayrılmış izin listesi.</param>
    /// <param name="machineId">Opsiyonel cihaz / gateway ajan kimliği.</param>
    public string IssueAccessJwt(
        long userId,
        bool isAdmin,
        string scopes,
        TimeSpan accessLifetime,
        string? machineId = null,
        string rolesCsv = "",
        string actorRole = "")
    {
        // Run on every issue, so a token is only produced from an enabled configuration with a key
        // of at least 32 bytes.
        ValidateConfiguration();

        var handler = new JwtSecurityTokenHandler();
        var expires = DateTime.UtcNow.Add(accessLifetime);

        var uidStr = userId.ToString(CultureInfo.InvariantCulture);
        // Every token carries all of these claims, even empty ones. A null machine id becomes an
        // empty string, the session category is always "Manual", and a fresh jti makes each token
        // distinct.
        var claims = new List<Claim>
        {
            tokenResolver.CreateUserId(userId),
            new(JwtKeyContainer.Sub, uidStr),
            new(JwtKeyContainer.Jti, Guid.NewGuid().ToString("N")),
            new(JwtKeyContainer.Scopes, scopes),
            new(JwtKeyContainer.Roles, rolesCsv),
            new(JwtKeyContainer.IsAdmin, isAdmin ? "true" : "false"),
            new(JwtKeyContainer.SessionCategory, SessionCategoryManual),
            new(JwtKeyContainer.MachineId, machineId ?? string.Empty),
            new(GatewayHeaderAuthenticationDefaults.IdentityKeyClaim, "user:" + uidStr),
        };
        // Actor role is the only optional claim and is trimmed, as it is in the gateway handler.
        if (!string.IsNullOrWhiteSpace(actorRole))
        {
            claims.Add(new Claim(GatewayHeaderAuthenticationDefaults.ActorRoleClaim, actorRole.Trim()));
        }

        var key = new SymmetricSecurityKey(JwtKeyBytes.Resolve(jwt.AccessTokenKey));
        var creds = new SigningCredentials(
            key,
            SecurityAlgorithms.HmacSha256Signature);

        // With notBefore null, no not-before time is written. The expiry is the current UTC time
        // plus the lifetime, so a 15-minute lifetime expires 15 minutes after issue.
        var token = new JwtSecurityToken(
            issuer: jwt.Issuer,
            audience: jwt.Audience,
            claims: claims,
            notBefore: null,
            expires: expires,
            signingCredentials: creds);

        return handler.WriteToken(token);
    }
}

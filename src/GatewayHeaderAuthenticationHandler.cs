/*
 * Authenticates a request from headers set by a gateway. A request with no user id header is left
 * to other schemes, and a wrong shared secret or a bad id fails. Otherwise a principal is built
 * from the header values. Optional headers add claims only when they are non-blank, while the user
 * name and identity key fall back to values derived from the id.
 */
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RedWood.Core.Abstractions.Authentication;

namespace AiTools.IdentityService.Authorization;

/// <summary>Gateway hop başlıkları → <see cref="ClaimTypes.NameIdentifier"/>; gateway <c>X-Gateway-Secret</c> ile doğrulanır.</summary>
public sealed class GatewayHeaderAuthenticationHandler : AuthenticationHandler<GatewayHeaderAuthenticationOptions>
{
    public GatewayHeaderAuthenticationHandler(
        IOptionsMonitor<GatewayHeaderAuthenticationOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var rawId = Request.Headers[GatewayHeaderAuthenticationDefaults.UserIdHeader].ToString();
        if (string.IsNullOrWhiteSpace(rawId))
        {
            // NoResult rather than Fail lets another scheme, such as the bearer scheme listed
            // beside this one, still authenticate the request.
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var secret = Request.Headers[GatewayHeaderAuthenticationDefaults.SharedSecretHeader].ToString();
        // An unset configured secret rejects every request that carries an id, so an empty header
        // can't match an empty secret. The comparison runs on the UTF-8 bytes through
        // FixedTimeEquals.
        if (string.IsNullOrEmpty(Options.SharedSecret) ||
            !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(Options.SharedSecret)))
        {
            return Task.FromResult(AuthenticateResult.Fail("Gecersiz X-Gateway-Secret header."));
        }

        // The id must parse as a positive 64-bit integer after trimming; " 42 " becomes 42, while
        // "0", "-5" and "abc" fail.
        if (!long.TryParse(rawId.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var userId) ||
            userId <= 0)
        {
            return Task.FromResult(AuthenticateResult.Fail("Gecersiz X-User-Id header."));
        }

        // Re-formatting the parsed number normalises the value, so "+007" is stored as "7", and
        // the same value goes into the name-identifier, id and sub claims.
        var uid = userId.ToString(CultureInfo.InvariantCulture);
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, uid),
            new(JwtKeyContainer.Id, uid),
            new(JwtKeyContainer.Sub, uid),
        };

        var userName = Request.Headers[GatewayHeaderAuthenticationDefaults.UserNameHeader].ToString();
        if (string.IsNullOrWhiteSpace(userName))
        {
            userName = "pat:" + uid;
        }

        claims.Add(new Claim(JwtKeyContainer.Username, userName));
        claims.Add(new Claim(ClaimTypes.Name, userName));

        var machineId = Request.Headers[GatewayHeaderAuthenticationDefaults.MachineIdHeader].ToString();
        if (!string.IsNullOrWhiteSpace(machineId))
        {
            claims.Add(new Claim(JwtKeyContainer.MachineId, machineId));
        }

        var scopes = Request.Headers[GatewayHeaderAuthenticationDefaults.ScopesHeader].ToString();
        if (!string.IsNullOrWhiteSpace(scopes))
        {
            claims.Add(new Claim(JwtKeyContainer.Scopes, scopes));
            // The raw header is kept in the scopes claim, and each space-separated entry also
            // becomes its own scope claim; "memory:read memory:write" gives two.
            foreach (var scope in scopes.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                claims.Add(new Claim("scope", scope));
            }
        }

        var actorRole = Request.Headers[GatewayHeaderAuthenticationDefaults.ActorRoleHeader].ToString();
        if (!string.IsNullOrWhiteSpace(actorRole))
        {
            claims.Add(new Claim(GatewayHeaderAuthenticationDefaults.ActorRoleClaim, actorRole.Trim()));
        }

        var identityKey = Request.Headers[GatewayHeaderAuthenticationDefaults.IdentityKeyHeader].ToString();
        if (string.IsNullOrWhiteSpace(identityKey))
        {
            // This defaults to "user:42" for id 42, the same form the token issuer writes, so both
            // schemes yield the same key for a user.
            identityKey = "user:" + uid;
        }

        claims.Add(new Claim(GatewayHeaderAuthenticationDefaults.IdentityKeyClaim, identityKey.Trim()));

        // Passing the scheme name as the authentication type is what makes IsAuthenticated true
        // for the filters and the resolver.
        var identity = new ClaimsIdentity(claims, Scheme.Name);
        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(ticket));
    }
}

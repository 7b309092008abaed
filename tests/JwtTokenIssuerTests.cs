/*
 * Tests JwtTokenIssuer directly. It checks the refusal codes from ValidateConfiguration, then
 * round-trips an issued token by validating it with the same issuer, audience and
 * JwtKeyBytes-derived key and reading its claims back.
 */
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using RedWood.Core.Abstractions.Authentication;
using RedWood.Core.Abstractions.Exceptions;

namespace AiTools.IdentityService.Authorization.Tests;

public sealed class JwtTokenIssuerTests
{
    /// <summary>
    /// Long enough for ValidateConfiguration to accept, unlike "short".
    /// </summary>
    private const string Key = "test-access-token-key-of-32-bytes-min";

    private static JwtTokenIssuer Create(bool enabled, string key) => new(
        new TokenResolver(),
        Options.Create(new JwtSettings { Enabled = enabled, AccessTokenKey = key, Issuer = "iss", Audience = "aud" }));

    /// <summary>
    /// Disabled settings and a whitespace-only key both give auth.jwt.disabled, while a key that is
    /// present but too short gives auth.jwt.key_invalid.
    /// </summary>
    [Theory]
    [InlineData(false, Key, "auth.jwt.disabled")]
    [InlineData(true, " ", "auth.jwt.disabled")]
    [InlineData(true, "short", "auth.jwt.key_invalid")]
    public void ValidateConfiguration_Refuses(bool enabled, string key, string code)
    {
        var ex = Assert.Throws<ServiceException>(() => Create(enabled, key).ValidateConfiguration());
        Assert.Equal(code, ex.Code);
    }

    [Fact]
    public void IssueAccessJwt_ValidatesWithJwtKeyBytes()
    {
        var token = Create(true, Key).IssueAccessJwt(7, true, "memory:read", TimeSpan.FromMinutes(5), "m1", actorRole: " agent ");

        // With inbound mapping off, claims are found under the short names the issuer wrote.
        var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
        var principal = handler.ValidateToken(token, new TokenValidationParameters
        {
            ValidIssuer = "iss",
            ValidAudience = "aud",
            IssuerSigningKey = new SymmetricSecurityKey(JwtKeyBytes.Resolve(Key)),
        }, out _);

        Assert.Equal("7", principal.FindFirst("id")?.Value);
        // sub repeats the user id, and identity_key is derived from it as user:7.
        Assert.Equal("7", principal.FindFirst("sub")?.Value);
        Assert.Equal("true", principal.FindFirst("is_admin")?.Value);
        Assert.Equal("memory:read", principal.FindFirst("scopes")?.Value);
        Assert.Equal("m1", principal.FindFirst("machine_id")?.Value);
        // The role was passed as " agent " and is expected back trimmed.
        Assert.Equal("agent", principal.FindFirst("actor_role")?.Value);
        Assert.Equal("user:7", principal.FindFirst("identity_key")?.Value);
    }
}

/*
 * Drives the example host over HTTP through WebApplicationFactory. It covers gateway-header
 * sign-in, bearer tokens issued by the host's own /token endpoint, refusal of a short signing key,
 * and scope checks on /memory and /governance. SendAsync builds each GET request with a fresh
 * client and the given raw headers, and IssueAsync posts to /token and returns the token text.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace AiTools.IdentityService.Authorization.Tests;

/// <summary>Örnek sunucu üzerinden her iş.</summary>
public sealed class ExampleHostTests : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Sent as the gateway secret header. Requests carrying this pair are expected to authenticate,
    /// while a missing or different value gets 401.
    /// </summary>
    private static readonly (string, string) GatewaySecret = ("X-Gateway-Secret", "example-gateway-secret");
    private readonly WebApplicationFactory<Program> factory;

    public ExampleHostTests(WebApplicationFactory<Program> factory)
    {
        this.factory = factory;
    }

    [Fact]
    public async Task GatewayHeaders_SignInAndFillRequestContext()
    {
        // Scopes are space-separated here, giving one project-bound memory grant and one legacy
        // dotted governance scope.
        var response = await SendAsync(
            "/me",
            GatewaySecret,
            ("X-User-Id", "42"),
            ("X-User-Name", "ayse"),
            ("X-Scopes", "acme:memory:read governance.read"),
            ("X-Actor-Role", "agent"));
        response.EnsureSuccessStatusCode();

        var context = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(42, context.GetProperty("user").GetProperty("id").GetInt64());
        Assert.Equal("ayse", context.GetProperty("user").GetProperty("userName").GetString());
        Assert.Equal("agent", context.GetProperty("actorRole").GetString());
        Assert.Equal("user:42", context.GetProperty("identityKey").GetString());
        // Only acme is expected, because governance.read has no colon and fails TryParseGranted,
        // so it contributes no *.
        Assert.Equal("[\"acme\"]", context.GetProperty("allowedProjects").GetRawText());

        // A non-numeric user id, a missing secret, a wrong secret and no headers at all each yield
        // 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync("/me", GatewaySecret, ("X-User-Id", "abc"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync("/me", ("X-User-Id", "42"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync("/me", ("X-Gateway-Secret", "other"), ("X-User-Id", "42"))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync("/me")).StatusCode);
    }

    [Fact]
    public async Task IssuedToken_OpensMe_AndAdminNeedsIsAdmin()
    {
        // A non-admin token opens /me, but /admin answers 403; the same user with admin=true gets
        // 200.
        var user = await IssueAsync("/token?userId=7");
        var me = await SendAsync("/me", ("Authorization", "Bearer " + user));
        Assert.Contains("\"id\":7", await me.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync("/admin", ("Authorization", "Bearer " + user))).StatusCode);

        var admin = await IssueAsync("/token?userId=7&admin=true");
        Assert.Equal(HttpStatusCode.OK, (await SendAsync("/admin", ("Authorization", "Bearer " + admin))).StatusCode);
    }

    [Fact]
    public async Task ShortKey_TokenIsRefused()
    {
        // Overrides the signing key for this derived host only. The issuer refuses "short", and
        // /token maps the resulting ServiceException to 400 with its code.
        using var shortKey = factory.WithWebHostBuilder(b => b.UseSetting("JwtSettings:AccessTokenKey", "short"));
        var response = await shortKey.CreateClient().PostAsync("/token?userId=7", null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("auth.jwt.key_invalid", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A project-bound memory grant passes only for its own project, whether that project comes
    /// from the route or the query, and a wrong resource fails. /governance is a global check, so
    /// governance.read, which is project-less once mapped, passes, while acme:governance:read fails
    /// because project-bound grants never satisfy "*".
    /// </summary>
    [Theory]
    [InlineData("acme:memory:read", "/memory/acme", HttpStatusCode.OK)]
    [InlineData("acme:memory:read", "/memory/other", HttpStatusCode.Forbidden)]
    [InlineData("acme:memory:read", "/memory?project=other", HttpStatusCode.Forbidden)]
    [InlineData("acme:notes:read", "/memory/acme", HttpStatusCode.Forbidden)]
    [InlineData("governance.read", "/governance", HttpStatusCode.OK)]
    [InlineData("acme:governance:read", "/governance", HttpStatusCode.Forbidden)]
    public async Task RestRequiredScope(string scopes, string path, HttpStatusCode expected)
    {
        var response = await SendAsync(path, GatewaySecret, ("X-User-Id", "42"), ("X-Scopes", scopes));
        Assert.Equal(expected, response.StatusCode);
    }

    private async Task<string> IssueAsync(string path)
    {
        var response = await factory.CreateClient().PostAsync(path, null);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    private Task<HttpResponseMessage> SendAsync(string path, params (string Name, string Value)[] headers)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        foreach (var (name, value) in headers)
        {
            // Adding without validation passes values such as the space-separated scope list
            // through unchanged.
            request.Headers.TryAddWithoutValidation(name, value);
        }

        return factory.CreateClient().SendAsync(request);
    }
}

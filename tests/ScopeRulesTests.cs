/*
 * Runs table tests for the scope helpers: parsing granted scopes, project-aware matching against
 * memory:read, legacy governance mapping, and derivation and checking of allowed projects.
 */
using AiTools.IdentityService.AuthorizationEntity;

namespace AiTools.IdentityService.Authorization.Tests;

public sealed class ScopeRulesTests
{
    [Theory]
    [InlineData(" acme : memory : read ", true, "acme", "memory", "read")]
    [InlineData("memory:read", true, null, "memory", "read")]
    [InlineData("memory", false, null, null, null)]
    [InlineData("a:b:c:d", false, null, null, null)]
    [InlineData("acme::read", false, null, null, null)]
    public void TryParseGranted(string scope, bool ok, string? project, string? resource, string? action)
    {
        Assert.Equal(ok, ScopeMatch.TryParseGranted(scope, out var parsed));
        if (ok)
        {
            // Compared as a whole tuple, so a two-part scope must come back with a null project.
            Assert.Equal((project, resource!, action!), parsed);
        }
    }

    /// <summary>
    /// Every case is checked against memory:read. The project column is the requested project,
    /// where * means a global check and null means unresolved. So acme:memory:read fails only for
    /// other and for *.
    /// </summary>
    [Theory]
    [InlineData("memory:read", "acme", true)]
    [InlineData("memory:read", "*", true)]
    [InlineData("*:*", "acme", true)]
    [InlineData("memory:write", "acme", false)]
    [InlineData("notes:read", "acme", false)]
    [InlineData("*:memory:read", "*", true)]
    [InlineData("acme:memory:read", "ACME", true)]
    [InlineData("acme:memory:read", null, true)]
    [InlineData("acme:memory:read", "other", false)]
    [InlineData("acme:memory:read", "*", false)]
    public void Satisfies(string granted, string? project, bool expected)
    {
        Assert.True(ScopeMatch.TryParseGranted(granted, out var parsed));
        Assert.Equal(expected, ScopeMatch.Satisfies(parsed, project, "memory", "read"));
    }

    [Theory]
    [InlineData("governance.read", "governance:read")]
    [InlineData("governance:read", null)]
    [InlineData("governance.", null)]
    [InlineData("memory.read", null)]
    public void TryMapLegacyGovernance(string scope, string? mapped)
    {
        Assert.Equal(mapped is not null, ScopeMatch.TryMapLegacyGovernance(scope, out var result));
        Assert.Equal(mapped ?? string.Empty, result);
    }

    [Fact]
    public void ProjectAccess()
    {
        // memory:write adds *, ACME is dropped as a case-insensitive duplicate of acme, and bad is
        // skipped. When nothing parses, the result is null rather than an empty list.
        Assert.Equal(
            new[] { "acme", "*" },
            ScopeProjectAccess.DeriveAllowedProjects(new[] { "acme:memory:read", "ACME:notes:read", "memory:write", "bad" }));
        Assert.Null(ScopeProjectAccess.DeriveAllowedProjects(new[] { "bad" }));
        // Slugs match case-insensitively, and a * entry admits any slug.
        Assert.True(ScopeProjectAccess.AllowsProject(new[] { "acme" }, "Acme"));
        Assert.True(ScopeProjectAccess.AllowsProject(new[] { "*" }, "other"));
        Assert.False(ScopeProjectAccess.AllowsProject(new[] { "acme" }, "other"));
    }
}

/*
 * Parses granted scope strings into an optional project, a resource and an action, then decides
 * whether one grant covers a required resource:action for a project. Resource and action match
 * exactly or through *. Legacy governance.x scopes can be rewritten as governance:x.
 */
namespace AiTools.IdentityService.AuthorizationEntity;

/// <summary>
/// Verilmiş scope kuralları: <c>"kaynak:eylem"</c> (tüm projeler) veya <c>"proje:kaynak:eylem"</c> (yalnız o proje);
/// her parça <c>*</c> olabilir.
/// </summary>
public static class ScopeMatch
{
    private const string LegacyGovernancePrefix = "governance.";

    public static bool TryParseGranted(string scope, out (string? Project, string Resource, string Action) parsed)
    {
        parsed = default;
        // Parts are trimmed, so " acme : memory : read " parses as (acme, memory, read), and an
        // empty part, as in acme::read, rejects the scope.
        var parts = scope.Split(':', StringSplitOptions.TrimEntries);
        if (parts.Length is < 2 or > 3 || parts.Any(p => p.Length == 0))
        {
            return false;
        }

        // Two parts give a project-less grant, which is stored with a null project.
        parsed = parts.Length == 2 ? (null, parts[0], parts[1]) : (parts[0], parts[1], parts[2]);
        return true;
    }

    /// <param name="project">İstenen proje; <c>"*"</c> global denetim, <c>null</c> çözülemedi.</param>
    public static bool Satisfies(
        (string? Project, string Resource, string Action) granted,
        string? project,
        string resource,
        string action)
    {
        if (!Covers(granted.Resource, resource) || !Covers(granted.Action, action))
        {
            return false;
        }

        // A project-less or * grant fits any project, and a null (unresolved) project accepts any
        // grant whose resource and action matched.
        if (granted.Project is null or "*" || project is null)
        {
            return true;
        }

        // A project-bound grant fails the global check "*". Otherwise projects compare
        // case-insensitively, so acme grants ACME.
        return project != "*" && string.Equals(granted.Project, project, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Eski <c>governance.&lt;eylem&gt;</c> scope'unu <c>governance:&lt;eylem&gt;</c> biçimine çevirir.</summary>
    public static bool TryMapLegacyGovernance(string scope, out string mapped)
    {
        mapped = string.Empty;
        // A bare "governance." with nothing after the dot is not mapped.
        if (!scope.StartsWith(LegacyGovernancePrefix, StringComparison.Ordinal) ||
            scope.Length == LegacyGovernancePrefix.Length)
        {
            return false;
        }

        mapped = "governance:" + scope[LegacyGovernancePrefix.Length..];
        return true;
    }

    /// <summary>
    /// The == comparison is ordinal and case-sensitive, so "Read" does not cover "read".
    /// </summary>
    private static bool Covers(string granted, string required) => granted == "*" || granted == required;
}

/*
 * Turns granted scopes into the list of projects a caller may use and checks a slug against that
 * list. A * entry stands for a project-less grant and admits every project.
 */
namespace AiTools.IdentityService.AuthorizationEntity;

/// <summary>Verilmiş scope'lardan izinli projeler.</summary>
public static class ScopeProjectAccess
{
    /// <summary>Çözülen scope'ların tekil projeleri (projesiz scope için <c>*</c>); hiçbiri çözülmezse <c>null</c>.</summary>
    public static IReadOnlyList<string>? DeriveAllowedProjects(IEnumerable<string> granted)
    {
        var projects = new List<string>();
        foreach (var scope in granted)
        {
            if (ScopeMatch.TryParseGranted(scope, out var parsed) &&
                !projects.Contains(parsed.Project ?? "*", StringComparer.OrdinalIgnoreCase))
            {
                projects.Add(parsed.Project ?? "*");
            }
        }

        return projects.Count > 0 ? projects : null;
    }

    public static bool AllowsProject(IReadOnlyList<string> allowed, string slug)
        => allowed.Contains("*") || allowed.Contains(slug, StringComparer.OrdinalIgnoreCase);
}

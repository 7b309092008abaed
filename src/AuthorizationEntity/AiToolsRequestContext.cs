namespace AiTools.IdentityService.AuthorizationEntity;

/// <summary>İstek başına (scoped) IAM bağlamı.</summary>
public sealed class AiToolsRequestContext
{
    private readonly List<string> requiredScopes = new();

    public AiToolsUserInfo? User { get; set; }

    public string? ActorRole { get; set; }

    public string? IdentityKey { get; set; }

    /// <summary>Oturuma verilmiş scope'lar; yoksa <c>null</c>.</summary>
    public IReadOnlyList<string>? Scopes { get; set; }

    /// <summary>Scope'lardan türetilen izinli projeler (<c>*</c> tümü); yoksa <c>null</c>.</summary>
    public IReadOnlyList<string>? AllowedProjects { get; set; }

    public bool IsMcpCall { get; set; }

    /// <summary>İsteğin filtrelerinin beyan ettiği <c>"kaynak:eylem"</c> scope'ları.</summary>
    public IReadOnlyList<string> RequiredScopes => requiredScopes;

    public void DeclareRequiredScope(string resource, string action)
    {
        var scope = resource + ":" + action;
        if (!requiredScopes.Contains(scope))
        {
            requiredScopes.Add(scope);
        }
    }
}

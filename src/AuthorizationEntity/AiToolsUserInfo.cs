namespace AiTools.IdentityService.AuthorizationEntity;

/// <summary>İsteği yapan oturum açmış kullanıcı.</summary>
public sealed class AiToolsUserInfo
{
    public long Id { get; set; }

    public string? UserName { get; set; }

    public bool IsAdmin { get; set; }
}

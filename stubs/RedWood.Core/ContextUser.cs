// RedWood.Core çatısının yerine geçen küçük çalışan vekil (stand-in): yalnızca bu kütüphanenin çağırdığı üyeler.
namespace RedWood.Core.Abstractions.Entity;

/// <summary>Bağlam kullanıcısı.</summary>
public sealed class ContextUser
{
    public string? UserId { get; set; }

    public string? UserName { get; set; }
}

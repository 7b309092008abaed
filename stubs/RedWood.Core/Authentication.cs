// RedWood.Core çatısının yerine geçen küçük çalışan vekil (stand-in): yalnızca bu kütüphanenin çağırdığı üyeler.
using System.Globalization;
using System.Security.Claims;

namespace RedWood.Core.Abstractions.Authentication;

/// <summary>Kullanıcı kimliği claim'ini üretir.</summary>
public interface ITokenResolver
{
    Claim CreateUserId(long userId);
}

/// <summary><c>id</c> claim'i, kimlik invariant kültürde yazılır.</summary>
public sealed class TokenResolver : ITokenResolver
{
    public Claim CreateUserId(long userId) => new("id", userId.ToString(CultureInfo.InvariantCulture));
}

/// <summary>Erişim JWT'si ayarları.</summary>
public sealed class JwtSettings
{
    public bool Enabled { get; set; }

    public string AccessTokenKey { get; set; } = string.Empty;

    public string? Issuer { get; set; }

    public string? Audience { get; set; }
}

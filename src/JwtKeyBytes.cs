using System.Text;

namespace AiTools.IdentityService.Authorization;

/// <summary>JWT anahtar materyalinden simetrik imza anahtarı.</summary>
public static class JwtKeyBytes
{
    /// <summary>Yapılandırılmış anahtardan (ham UTF-8 baytlar) doğrudan türetir.</summary>
    public static byte[] Resolve(string configuredKey) => Encoding.UTF8.GetBytes(configuredKey);
}

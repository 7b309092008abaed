using Microsoft.AspNetCore.Authentication;

namespace AiTools.IdentityService.Authorization;

/// <summary>Gateway başlık şeması ayarları.</summary>
public sealed class GatewayHeaderAuthenticationOptions : AuthenticationSchemeOptions
{
    /// <summary>Gateway'in <c>X-Gateway-Secret</c> başlığında gönderdiği paylaşılan sır; boşsa başlıklara güvenilmez.</summary>
    public string? SharedSecret { get; set; }
}

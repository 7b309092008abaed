// RedWood.Core çatısının yerine geçen küçük çalışan vekil (stand-in): yalnızca bu kütüphanenin çağırdığı üyeler.
using RedWood.Core.Abstractions.Entity;

namespace RedWood.Core.Abstractions.ContextProvider;

/// <summary>İstek bağlamını çözen uygulama kancası.</summary>
public interface ICustomRequestContextResolver
{
    Task Resolve();
}

/// <summary>İsteğin o anki kullanıcısı; atanmamışsa <c>null</c>.</summary>
public sealed class CurrentContextUser
{
    public ContextUser? User { get; set; }
}

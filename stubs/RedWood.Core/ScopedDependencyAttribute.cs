// RedWood.Core çatısının yerine geçen küçük çalışan vekil (stand-in): yalnızca bu kütüphanenin çağırdığı üyeler.
namespace RedWood.Core.DependencyInjection;

/// <summary>Sınıfın istek başına (scoped) kaydedilmesini ister; <see cref="ServiceType"/> verilirse o tür olarak.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ScopedDependencyAttribute : Attribute
{
    public Type? ServiceType { get; set; }
}

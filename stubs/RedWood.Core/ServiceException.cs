// RedWood.Core çatısının yerine geçen küçük çalışan vekil (stand-in): yalnızca bu kütüphanenin çağırdığı üyeler.
namespace RedWood.Core.Abstractions.Exceptions;

/// <summary>Hata kodunu taşıyan servis hatası.</summary>
public sealed class ServiceException : Exception
{
    private ServiceException(string code, string message)
        : base(message)
    {
        Code = code;
    }

    public string Code { get; }

    public static ServiceException BadRequestException(string code, string message) => new(code, message);
}

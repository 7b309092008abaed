/*
 * Names shared by the gateway scheme: the scheme name, the request headers the handler reads, and
 * the two claim types it writes, which the token issuer and request-context resolver also use.
 */
namespace AiTools.IdentityService.Authorization;

public static class GatewayHeaderAuthenticationDefaults
{
    public const string AuthenticationScheme = "GatewayHeader";
    public const string SharedSecretHeader = "X-Gateway-Secret";
    public const string UserIdHeader = "X-User-Id";
    public const string UserNameHeader = "X-User-Name";
    public const string MachineIdHeader = "X-Machine-Id";
    public const string ScopesHeader = "X-Scopes";
    public const string ActorRoleHeader = "X-Actor-Role";
    public const string ActorRoleClaim = "actor_role";
    public const string IdentityKeyHeader = "X-Identity-Key";
    public const string IdentityKeyClaim = "identity_key";
}

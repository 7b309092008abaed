/*
 * Claim type names written by the token issuer and gateway handler and read back by the
 * request-context resolver and permission filter.
 */
namespace AiTools.IdentityService.Authorization;

internal static class JwtKeyContainer
{
    internal static string IsAdmin = "is_admin";
    internal static string Id = "id";
    internal static string Sub = "sub";
    internal static string Jti = "jti";
    internal static string Scopes = "scopes";
    internal static string Roles = "roles";
    internal static string SessionCategory = "session_category";
    internal static string MachineId = "machine_id";
    internal static string Username = "username";
}

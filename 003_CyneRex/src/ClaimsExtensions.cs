/*
 * Returns the first claim of one fixed type from a principal, or null.
 */
using System.Security.Claims;



internal static class ClaimsExtensions

{

    public static Claim GetPrincipalClaim(this ClaimsPrincipal user)

    {

        return user.FindFirst(ResourceStringCache.GetString(-1857882180));

    }

}

using System.Security.Claims;



internal static class ClaimsExtensions

{

    public static Claim GetPrincipalClaim(this ClaimsPrincipal user)

    {

        Claim claim = user.FindFirst(ResourceStringCache.GetString(-1857882180));

        return claim;

    }

}

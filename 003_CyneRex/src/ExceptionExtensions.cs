/*
 * Follows the InnerException chain and returns its last exception, or the input itself.
 */
using System;

internal static class ExceptionExtensions
{
    public static Exception GetInnermostException(this Exception ex)
    {
        while (ex.InnerException != null)
            ex = ex.InnerException;
        return ex;
    }
}

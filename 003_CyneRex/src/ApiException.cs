/*
 * Exception carrying an AuthErrorCode alongside the usual message and inner exception; callers
 * read the code through GetErrorCode because the field is private.
 */
using System;



internal sealed class ApiException : Exception

{

    private readonly AuthErrorCode errorCode;



    public ApiException(AuthErrorCode statusCode)

    {

        errorCode = statusCode;

    }



    public ApiException(AuthErrorCode statusCode, string message)

        : base(message)

    {

        errorCode = statusCode;

    }



    public ApiException(AuthErrorCode statusCode, string message, Exception innerException)

        : base(message, innerException)

    {

        errorCode = statusCode;

    }



    public AuthErrorCode GetErrorCode()

    {

        return errorCode;

    }



    public static ApiException CreateWithMessage(string message)

    {

        // default(AuthErrorCode) is the enum's zero value, so exceptions made here carry that
        // code.
        return new ApiException(default(AuthErrorCode), message);

    }

}

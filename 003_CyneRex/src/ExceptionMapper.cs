/*
 * Translates an exception into an error category and an array of error details by matching its
 * runtime type against argument, validation, API, JSON patch and cancellation failures, with
 * anything else reported as unknown. Each detail carries a code and the exception's message, and
 * validation failures add one entry per failure.
 */
using System.Threading.Tasks;
using System.Linq;
using System;
using FluentValidation;
using Microsoft.AspNetCore.JsonPatch.Exceptions;

internal static class ExceptionMapper
{
    public static (ErrorType, ErrorDetail[]) MapException(Exception ex)
    {
        // Cases are tested from top to bottom, so derived types such as ArgumentNullException land
        // in the ArgumentException case. TaskCanceledException must come before its base
        // OperationCanceledException to be matched on its own.
        switch (ex)
        {
            case ArgumentException argumentException:
                return (ErrorType.Arg, new[]
                    { new ErrorDetail { Code = AuthErrorCode.Info, Message = argumentException.Message } });

            case ValidationException validationException:
                // The exception's summary message comes first, then one detail per failure with
                // its code, property and severity, so two failures give three details.
                return (ErrorType.Validation,
                    new[] { new ErrorDetail { Code = AuthErrorCode.Info, Message = validationException.Message } }
                        .Concat(validationException.Errors.Select(failure => new ErrorDetail
                        {
                            Code = AuthErrorCode.Info,
                            Message = failure.ErrorMessage,
                            Details = new FailureInfo<string, string, Severity>(failure.ErrorCode, failure.PropertyName, failure.Severity)
                        }))
                        .ToArray()
                );

            case ApiException apiException:
                return (ErrorType.Http, new[]
                    { new ErrorDetail { Code = apiException.GetErrorCode(), Message = apiException.Message } }
                );

            case JsonPatchException jsonPatchException:
                return (ErrorType.Validation, new[]
                    { new ErrorDetail { Code = AuthErrorCode.Info, Message = jsonPatchException.Message } }
                );

            case TaskCanceledException taskCanceledException:
                return (ErrorType.Cancel, new[]
                    { new ErrorDetail { Code = AuthErrorCode.Debug, Message = taskCanceledException.Message } }
                );

            case OperationCanceledException operationCanceledException:
                return (ErrorType.Cancel, new[]
                    { new ErrorDetail { Code = AuthErrorCode.Debug, Message = operationCanceledException.Message } }
                );

            // A null argument also reaches this case, and reading its Message then throws
            // NullReferenceException.
            default:
                return (ErrorType.Unknown, new[]
                    { new ErrorDetail { Code = AuthErrorCode.Off, Message = ex.Message } }
                );
        }
    }
}

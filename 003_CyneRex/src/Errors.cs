internal enum AuthErrorCode
{
    Unknown,
    InvalidRequest,
    Unauthorized,
    Forbidden,
    AccessDenied,
    NotFound,
    Debug,
    Info,
    Off
}

internal enum ErrorType
{
    Unknown,
    Arg,
    Validation,
    Http,
    Cancel
}

internal enum SortDirection
{
    Ascending,
    Descending
}

internal sealed class ErrorDetail
{
    public AuthErrorCode Code { get; set; }

    public string Message { get; set; }

    public object Details { get; set; }
}

/// <summary>
/// One failed rule: its code, the property it concerns and how grave it is.
/// </summary>
internal sealed class FailureInfo<TCode, TProperty, TSeverity>
{
    public FailureInfo(TCode code, TProperty property, TSeverity severity)
    {
        Code = code;
        Property = property;
        Severity = severity;
    }

    public TCode Code { get; }

    public TProperty Property { get; }

    public TSeverity Severity { get; }
}

/// <summary>
/// What an IPrincipalProcessor makes of a principal. Nothing reads anything from it yet.
/// </summary>
internal sealed class PrincipalInfo
{
}

/// <summary>
/// The value that AmbientContext carries along an async flow. Nothing reads anything from it yet.
/// </summary>
internal sealed class AmbientContextValue
{
}

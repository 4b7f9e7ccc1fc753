// STAND-IN for the product's hidden string table (ResourceStringCache). The real table is not
// part of this source and is not decoded: each key comes back as its own decimal text, so that
// both sides of a conversation (the library and the stand-in servers) agree on the same names
// without any real string being revealed.
using System.Globalization;

internal static class ResourceStringCache
{
    public static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}

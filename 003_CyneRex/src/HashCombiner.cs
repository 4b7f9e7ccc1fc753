/// <summary>
/// Hash combining for value types built from several parts. Null parts count as zero.
/// </summary>
internal static class HashCombiner
{
    public static int Combine(object[] parts)
    {
        unchecked
        {
            int hash = 17;
            foreach (object part in parts)
            {
                hash = hash * 31 + (part?.GetHashCode() ?? 0);
            }
            return hash;
        }
    }
}

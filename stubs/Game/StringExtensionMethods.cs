// Stand-in for the game's StringExtensionMethods: GetStableHashCode, a string hash that is the
// same in every run and on every machine (the game keys prefabs, ZDO values and RPCs with it).
public static partial class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: deterministic, unlike string.GetHashCode on .NET.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str ?? "")
            {
                hash = (hash ^ (uint)(c & 0xFF)) * 16777619;
                hash = (hash ^ (uint)(c >> 8)) * 16777619;
            }
            return (int)hash;
        }
    }
}

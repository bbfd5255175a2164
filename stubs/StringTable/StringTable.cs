// Stand-in for the launcher's hidden-string table. The real table decodes the launcher's own
// strings; this one decodes nothing and returns the id's digits as text, so a hidden config key
// is its number.
internal static class StringTable
{
    public static string hp(int id)
    {
        return id.ToString();
    }
}

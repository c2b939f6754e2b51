namespace CALTADEX
{
    /// <summary>
    /// Names the product is sold under.
    /// </summary>
    public static class OEM
    {
        public const string SuiteName = "CALTADEX GxP";
    }
}

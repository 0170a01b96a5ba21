namespace SydaRa.Talratro.Client.Core
{
    /// <summary>
    /// Defines Build Type as string
    /// </summary>
    public static class BuildTypeProvider
    {
        /// <summary>
        /// Always "Pro"; callers comparing against other build type names never match.
        /// </summary>
        public static string Current
        {
            get
            {
                return "Pro";
            }
        }
    }
}

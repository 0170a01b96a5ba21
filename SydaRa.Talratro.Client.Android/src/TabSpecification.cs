/*
 * Holds the four tab identifiers as string constants, each equal to its own name.
 */
namespace SydaRa.Talratro.Client.Android
{
    public static class TabSpecification
    {
        public const string Timetable = "Timetable";
        public const string Services = "Services";
        public const string Favorites = "Favorites";
        public const string About = "About";
    }
}

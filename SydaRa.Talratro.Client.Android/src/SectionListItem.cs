namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// One row of a sectioned list: the item, the title of the section it belongs to and an
    /// optional icon shown in that section's header (0 for none).
    /// </summary>
    public class SectionListItem
    {
        public SectionListItem(object item, string section)
            : this(item, section, 0)
        {
        }

        public SectionListItem(object item, string section, int icon)
        {
            Item = item;
            Section = section;
            Icon = icon;
        }

        public object Item { get; private set; }

        public string Section { get; private set; }

        public int Icon { get; private set; }
    }
}

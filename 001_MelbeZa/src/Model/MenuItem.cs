namespace MelbeZa.Model
{
    /// <summary>
    /// An entry of the main window's menu: its icon (a PackIconKind name), its title and the page
    /// it shows.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string icon, string name, object content)
        {
            Icon = icon;
            Name = name;
            Content = content;
        }

        public string Icon { get; }
        public string Name { get; }
        public object Content { get; }
    }
}

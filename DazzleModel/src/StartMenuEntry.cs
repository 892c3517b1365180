namespace Dazzle.Model
{
    /// <summary>
    /// StartMenuEntry is a record that is used to communicate the desired start menu and desktop
    /// creation (or not) and where any resulting shortcuts will reside.
    /// </summary>
    public class StartMenuEntry
    {
        /// <summary>
        /// Plain record; a null name means that shortcut is not wanted.
        /// </summary>
        public string StartMenuName;
        public string DesktopName;
        public IIcon Icon;
        public string PathUnderProgramsMenu;
        public string PathUnderDesktop;
        public string Shortcut;
        public string ShortcutArgs;
        public string Description;
    }
}

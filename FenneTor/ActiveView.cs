namespace FenneTor
{
    /// <summary>
    /// The page on screen, kept in App.Instance.CurrentView; Login until the first navigation.
    /// </summary>
    public enum ActiveView
    {
        Login,
        Main,
        Details,
        Sections,
        Graphs,
        Scan,
        Settings,
        Register
    }
}

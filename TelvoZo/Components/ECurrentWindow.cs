namespace TelvoZo.Components
{
    /// <summary>
    /// Window that hosts a title bar.
    /// </summary>
    public enum ECurrentWindow
    {
        MainWindow,
        NavigationViewWindow
    }
}

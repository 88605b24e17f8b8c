namespace TelvoZo.Components
{
    /// <summary>
    /// Look of the title bar. Native must stay first: TitleBar styles itself for it as the default.
    /// </summary>
    public enum ETitleBarMode
    {
        Native,
        Player,
        PlayerFullScreen,
        Transparent,
        ErrorStream,
        SplashScreen
    }
}

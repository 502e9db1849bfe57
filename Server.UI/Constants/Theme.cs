namespace Telridor.VelteVio.Server.UI.Constants;

public static class Theme
{
    public static MudTheme ApplicationTheme() => new()
    {
        PaletteLight = new PaletteLight { Primary = "#1976d2", AppbarBackground = "#1976d2" }
    };

    public static class CustomIcons
    {
        /// <summary>
        /// The logo's art is a blank placeholder (an empty 200 by 49 group).
        /// </summary>
        public const string VelteVio = "<g></g>";
    }
}

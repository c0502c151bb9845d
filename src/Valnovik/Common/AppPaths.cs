namespace Valnovik.Common;

/// <summary>Where a product keeps its files for one user.</summary>
public sealed class AppPaths
{
    /// <summary>Settings and history; outlives an uninstall.</summary>
    public string SettingsDir { get; }

    /// <summary>Where <see cref="SelfInstall"/> puts the program.</summary>
    public string InstallDir { get; }

    private AppPaths(string settingsDir, string installDir)
    {
        SettingsDir = settingsDir;
        InstallDir = installDir;
    }

    /// <summary>Asked with <see cref="Environment.SpecialFolderOption.Create"/>: on Linux the default
    /// option answers "" when the folder (XDG_CONFIG_HOME, ~/.config) does not exist yet.</summary>
    public static AppPaths ForCurrentUser(ProductInfo product)
    {
        string Folder(Environment.SpecialFolder f) =>
            Path.Combine(Environment.GetFolderPath(f, Environment.SpecialFolderOption.Create), "Valnovik", product.Name);
        return new AppPaths(Folder(Environment.SpecialFolder.ApplicationData),
                            Folder(Environment.SpecialFolder.LocalApplicationData));
    }
}

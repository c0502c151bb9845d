using System.Diagnostics;

namespace Valnovik.Common;

/// <summary>
/// The verbs every Valnovik product answers: <c>install</c> (or <c>setup</c>) copies the running
/// program into the product's folder for this user, <c>uninstall</c> removes it again. Settings and
/// history are left alone.
/// </summary>
public static class SelfInstall
{
    /// <summary>Acts on a verb and answers false, so the caller exits; true on an ordinary launch.</summary>
    public static bool Run(ProductInfo product, string[] args)
    {
        var target = AppPaths.ForCurrentUser(product).InstallDir;
        bool installed = Path.GetRelativePath(target, AppContext.BaseDirectory) == ".";   // this is the installed copy
        switch (args.FirstOrDefault()?.ToLowerInvariant())
        {
            case "install" or "setup":
                var from = AppContext.BaseDirectory;
                foreach (var file in installed ? [] : Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(target, Path.GetRelativePath(from, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(to)!);
                    File.Copy(file, to, overwrite: true);
                }
                Console.WriteLine($"{product.Title} {product.Version} installed in {target}");
                return false;
            case "uninstall":
#if WINDOWS
                SingleInstance.AskToQuit(product, TimeSpan.FromSeconds(5));
                // The running copy's own files stay locked until it exits; a shell in the folder above removes them then.
                if (installed)
                    Process.Start(new ProcessStartInfo("cmd.exe", $"/c timeout /t 2 /nobreak >nul & rmdir /s /q \"{product.Name}\"")
                        { CreateNoWindow = true, WorkingDirectory = Path.GetDirectoryName(target)! });
                else
#endif
                if (Directory.Exists(target)) Directory.Delete(target, recursive: true);
                Console.WriteLine($"{product.Title} removed from {target}");
                return false;
            default:
                return true;
        }
    }
}

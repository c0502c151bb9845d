namespace Valnovik.Common;

/// <summary>The process-wide set-up every Valnovik product makes before its first window.</summary>
public static class ValnovikApp
{
    /// <summary>On Windows, the Windows Forms set-up the hidden single-instance window relies on;
    /// elsewhere there is nothing to set up.</summary>
    public static void Initialize()
    {
#if WINDOWS
        System.Windows.Forms.Application.SetHighDpiMode(System.Windows.Forms.HighDpiMode.PerMonitorV2);
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
#endif
    }
}

/*
 * Binds four user32 functions through P/Invoke: one lets another process take the foreground, and
 * the others check whether a window is minimized, show it, and bring it forward.
 */
using System.Runtime.InteropServices;

namespace Valnovik.Common;

/// <summary>The user32 calls the single-instance channel makes.</summary>
internal static class ValnovikNative
{
    [DllImport("user32.dll")]
    internal static extern bool AllowSetForegroundWindow(int processId);

    /// <summary>
    /// Takes a raw window handle as nint and is true when that window is minimized.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern bool IsIconic(nint window);

    [DllImport("user32.dll")]
    internal static extern bool ShowWindow(nint window, int command);

    [DllImport("user32.dll")]
    internal static extern bool SetForegroundWindow(nint window);
}

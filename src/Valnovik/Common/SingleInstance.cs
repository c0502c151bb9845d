using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>
/// The second-instance handling every Valnovik product uses.
/// </summary>
/// <remarks>
/// <para>One copy per product. A named mutex decides which one that is. It lives in
/// <c>Local\</c> — per desktop session — so two users share a product without
/// stepping on each other, and rides in the handle table, so a crash that never
/// reaches some "release" function still gives the mutex back: nothing to clean up,
/// nothing to go stale.</para>
/// <para>A second launch must <em>ask</em>, not fail. It opens two named events the
/// running copy set up and says "there is someone to bring forward" or "it is time to
/// quit". The owner acts on those through whatever show and quit map to, so this
/// class never learns there is a tray icon — it could be a window. Both callbacks are
/// marshalled onto the form's UI thread when a form is subscribed.</para>
/// <para>Variants of the same product are alternatives to each other, not versions of
/// one — they get different mutex names.</para>
/// </remarks>
public sealed class SingleInstance : IDisposable
{
    private const int AnyProcess = -1;
    private const int SwRestore = 9;

    private readonly Mutex _mutex;
    private readonly EventWaitHandle _show, _quit;
    private RegisteredWaitHandle? _showWait, _quitWait;
    private bool _disposed;

    private SingleInstance(ProductInfo product, Mutex mutex)
    {
        _mutex = mutex;
        _show = new EventWaitHandle(false, EventResetMode.AutoReset, ShowName(product));
        _quit = new EventWaitHandle(false, EventResetMode.AutoReset, QuitName(product));
    }

    /// <summary>
    /// Claim the product, or discover that it is already running.
    /// </summary>
    /// <returns>The claim when this is the first copy; <see langword="null"/> when one was
    /// found, having been asked to come forward. Keep the claim for the life of the process —
    /// it is the whole point, and the mutex goes when you do.</returns>
    /// <remarks>
    /// Dispose is left to the caller, and nothing else releases the mutex. A crash releases
    /// it too: the handle goes with the process.
    /// </remarks>
    public static SingleInstance? Claim(ProductInfo product)
    {
        var mutex = new Mutex(false, MutexName(product));
        bool owned;
        try { owned = mutex.WaitOne(0); }
        catch (AbandonedMutexException) { owned = true; }   // its previous owner died without releasing
        if (owned) return new SingleInstance(product, mutex);

        mutex.Dispose();
        Signal(ShowName(product), allowForeground: true);
        return null;
    }

    /// <summary>
    /// Subscribe this copy to a later launch's requests.
    /// </summary>
    /// <param name="form">The form the requests are marshalled to; restored and focused when no <paramref name="show"/> is given.</param>
    public void BringForwardOnRequest(Form form, Action? show = null, Action? quit = null)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        _showWait?.Unregister(null);
        _quitWait?.Unregister(null);
        _showWait = ThreadPool.RegisterWaitForSingleObject(_show, (_, _) => OnUi(form, show ?? (() => Restore(form))), null, -1, false);
        _quitWait = ThreadPool.RegisterWaitForSingleObject(_quit, (_, _) => OnUi(form, quit ?? Application.Exit), null, -1, false);
    }

    /// <summary>
    /// Whether another copy of this product is running in this desktop session.
    /// </summary>
    /// <returns>Whether another copy of this product is running in this desktop session.</returns>
    public static bool IsRunning(ProductInfo product)
    {
        if (!Mutex.TryOpenExisting(MutexName(product), out var mutex)) return false;  // no copy holds the name

        using (mutex)
        {
            try
            {
                // Ownership decides it — a copy that exits cleanly or crashes has given the
                // name back, and "is the process object still there" would say otherwise for
                // a little while first.
                if (!mutex.WaitOne(0)) return true;   // someone holds it
            }
            catch (AbandonedMutexException) { /* the owner died without releasing — which is what counted */ }

            mutex.ReleaseMutex();   // ours now: looking is not taking, and nobody competes over the answer
            return false;
        }
    }

    /// <summary>
    /// Ask a running copy of this product to quit, and wait up to <paramref name="timeout"/> for it to go.
    /// </summary>
    /// <returns>Whether no copy is running any more.</returns>
    public static bool AskToQuit(ProductInfo product, TimeSpan timeout)
    {
        if (!Mutex.TryOpenExisting(MutexName(product), out var mutex)) return true;   // nothing to switch off

        using (mutex)
        {
            Signal(QuitName(product), allowForeground: true);
            bool quit;
            try { quit = mutex.WaitOne(timeout); }
            catch (AbandonedMutexException) { quit = true; }       // the copy was killed instead

            if (quit) mutex.ReleaseMutex();
            return quit;
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _showWait?.Unregister(null);
        _quitWait?.Unregister(null);
        _show.Dispose();
        _quit.Dispose();
        try { _mutex.ReleaseMutex(); }
        catch (ApplicationException) { /* never owned it — we were the launcher */ }
        _mutex.Dispose();
    }

    private static string MutexName(ProductInfo p) => $"Local\\{p.AppUserModelId}.Running";
    private static string ShowName(ProductInfo p)  => $"Local\\{p.AppUserModelId}.Show";
    private static string QuitName(ProductInfo p)  => $"Local\\{p.AppUserModelId}.Quit";

    private static void Signal(string name, bool allowForeground)
    {
        if (allowForeground) ValnovikNative.AllowSetForegroundWindow(AnyProcess);
        if (!EventWaitHandle.TryOpenExisting(name, out var signal)) return;   // it went away between the check and here
        using (signal) signal.Set();
    }

    private static void OnUi(Form form, Action action)
    {
        // The form being gone is a real race here: a second launch can land in the window
        // between its waiter firing and this continuation running, and on a copy that is
        // mid-shutdown there is nowhere left to put the message. BeginInvoke throwing then
        // is correct — the request arrived too late to act on — so it is ignored rather
        // than taken down with the process.
        try
        {
            if (!form.IsDisposed && form.IsHandleCreated) form.BeginInvoke(action);
        }
        catch (InvalidOperationException) { /* the window went away first — too late to act on */ }
    }

    /// <summary>
    /// Put the window somewhere the user can get at — the relaunch answer when all there is
    /// to find is a window already open. Show alone does not: a hidden form is not minimised.
    /// </summary>
    private static void Restore(Form form)
    {
        if (form.IsDisposed) return;

        if (!form.Visible) form.Show();
        if (form.WindowState == FormWindowState.Minimized || ValnovikNative.IsIconic(form.Handle))
            ValnovikNative.ShowWindow(form.Handle, SwRestore);
        form.Activate();

        // The launcher that asked for this allowed any process to take the foreground,
        // so this copy may bring itself to the front.
        ValnovikNative.SetForegroundWindow(form.Handle);
    }
}

/*
 * Asks Windows to keep a window out of screen captures. If exclusion is refused, it falls back to
 * monitor-only display affinity. It does nothing on other systems or when no native handle is
 * available, and it swallows any interop exception.
 */
using System.Runtime.InteropServices;
using Avalonia.Controls;

namespace JalmeTor.KatalogExe.Services;

/// <summary>Pencereyi ekran paylasiminda gizlemeye calisir: once
/// WDA_EXCLUDEFROMCAPTURE; olmazsa WDA_MONITOR (siyah doner).</summary>
public static class EkranKoruma
{
    const uint WDA_NONE = 0x0;
    const uint WDA_MONITOR = 0x1;
    /// <summary>
    /// When the system rejects this value the call returns false, and WDA_MONITOR is tried instead.
    /// </summary>
    const uint WDA_EXCLUDEFROMCAPTURE = 0x11;

    [DllImport("user32.dll")]
    static extern bool SetWindowDisplayAffinity(IntPtr hwnd, uint dwAffinity);

    public static void Uygula(Window w)
    {
        if (!OperatingSystem.IsWindows()) return;
        try
        {
            // The native handle exists only once the window is realized; if it is not yet
            // available, the method returns without applying protection.
            var handle = w.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
            if (handle == IntPtr.Zero) return;
            if (!SetWindowDisplayAffinity(handle, WDA_EXCLUDEFROMCAPTURE))
                SetWindowDisplayAffinity(handle, WDA_MONITOR);
        }
        catch { }
    }
}

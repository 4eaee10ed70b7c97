/*
 * Saves and restores a WPF window's position through user32. Attach hooks SourceInitialized to
 * reload the settings and apply any stored WINDOWPLACEMENT once the native handle exists. It hooks
 * Closing to read the current placement and save it, while the handle is still valid.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ImageTransAppForWindows.Models
{
    /// <summary>
    /// ウィンドウの配置を IWindowSettings から復元し、閉じるときに保存する
    /// </summary>
    public static class WindowPlacementKeeper
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        public static void Attach(Window window, IWindowSettings settings)
        {
            // ハンドルができたら復元
            window.SourceInitialized += (sender, e) =>
            {
                // Reload runs before Placement is read, so values saved by an earlier session are
                // seen.
                settings.Reload();
                if (settings.Placement.HasValue)
                {
                    var placement = settings.Placement.Value;
                    // length is recomputed from the struct size and flags are cleared, so nothing
                    // stored in those fields is passed back to the call.
                    placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                    placement.flags = 0;
                    // 最小化のまま閉じても、次は通常の表示で開く
                    placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                    SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
                }
            };

            // 閉じるときに保存
            window.Closing += (sender, e) =>
            {
                // length must be set before the call
                var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
                GetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
                // The placement is overwritten on every close, including when it is unchanged.
                settings.Placement = placement;
                settings.Save();
            };
        }
    }
}

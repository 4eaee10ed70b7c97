/*
 * Persists a window's placement in user-scoped settings, keyed by the window type's full name so
 * each window class has its own; an unset value reads as null.
 */
using System.Configuration;
using System.Windows;

public class WindowSettings : ApplicationSettingsBase, IWindowSettings
{
    public WindowSettings(Window window)
        : base(window.GetType().FullName)
    {
    }
    // 画面設定
    [UserScopedSetting]
    public WINDOWPLACEMENT? Placement
    {
        get { return this["Placement"] == null ? (WINDOWPLACEMENT?)null : (WINDOWPLACEMENT)this["Placement"]; }
        set { this["Placement"] = value; }
    }

    void IWindowSettings.Reload()
    {
        this.Reload();
    }
}

/*
 * Declares the contract for storing a window's placement, together with sequential-layout copies
 * of the user32 WINDOWPLACEMENT, POINT and RECT structures that can be passed to native calls.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// ウィンドウの配置を保存・復元する設定
/// </summary>
public interface IWindowSettings
{
    /// <summary>
    /// Null means no placement has been stored; WindowPlacementKeeper then leaves the window where
    /// WPF puts it.
    /// </summary>
    WINDOWPLACEMENT? Placement { get; set; }

    void Reload();

    void Save();
}

/// <summary>
/// user32 の WINDOWPLACEMENT。XmlSerializer で書けるよう public フィールドで持つ。
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct WINDOWPLACEMENT
{
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct POINT
{
    public int X;
    public int Y;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct RECT
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}

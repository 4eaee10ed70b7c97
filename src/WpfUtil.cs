/*
 * Measures a control in its window's coordinates by translating its top-left and bottom-right
 * corners and subtracting, so any scaling between the control and the window is included.
 */
using System.Windows;

public static class WpfUtil
{
    /// <summary>
    /// コントロールの所属ウィンドウ上でのサイズを取得する
    /// </summary>
    /// <param name="target">サイズを取得するコントロール</param>
    /// <returns>所属ウィンドウの座標系でのコントロールのサイズ</returns>
    public static Size GetRealSize(FrameworkElement target)
    {
        Point basePoint = target.TranslatePoint(new Point(0, 0), Window.GetWindow(target));
        Point realPoint = target.TranslatePoint(new Point(target.ActualWidth, target.ActualHeight), Window.GetWindow(target));
        return (Size)(realPoint - basePoint);
    }
}

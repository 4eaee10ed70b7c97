/*
 * Lets WPF code use Windows Forms dialogs. It shows a Forms message box and maps its DialogResult
 * onto WPF's MessageBoxResult. It also runs the Forms color dialog, converting between WPF and
 * System.Drawing colors in both directions.
 */
using System.Windows;
using System.Windows.Forms;
using MediaColor = System.Windows.Media.Color;

/// <summary>
/// WPF から Windows Forms のダイアログを使う
/// </summary>
public static class FormUtil
{
    public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
    }

    public static MessageBoxResult ConvMessageBoxResult(DialogResult result)
    {
        // Only OK, Cancel, Yes and No have a direct match; Abort, Retry, Ignore and None all
        // become MessageBoxResult.None.
        switch (result)
        {
            case DialogResult.OK:
                return MessageBoxResult.OK;
            case DialogResult.Cancel:
                return MessageBoxResult.Cancel;
            case DialogResult.Yes:
                return MessageBoxResult.Yes;
            case DialogResult.No:
                return MessageBoxResult.No;
            default:
                return MessageBoxResult.None;
        }
    }

    /// <summary>
    /// 色の選択。キャンセルされたら color を返す。recentColors はダイアログの作成した色で更新する。
    /// </summary>
    public static MediaColor ColorPicker(MediaColor color, ref int[] recentColors)
    {
        using (var dialog = new ColorDialog
        {
            Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B),
            CustomColors = recentColors,
        })
        {
            var result = dialog.ShowDialog();
            // Read back before the result is checked, so the caller receives the dialog's custom
            // colors whether or not OK was pressed.
            recentColors = dialog.CustomColors;
            if (result != DialogResult.OK)
            {
                return color;
            }
            // Alpha is carried through from the dialog's color, as R, G and B are.
            return MediaColor.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
        }
    }
}

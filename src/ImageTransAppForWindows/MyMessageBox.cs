/*
 * Shows modal message boxes whose text is looked up by key in the current resource dictionary and
 * whose caption is always the "AppName" resource string. The methods differ only in the Windows
 * Forms buttons and icon passed to FormUtil.ShowMessageBox. Only the Yes/No/Cancel variant reports
 * the user's choice.
 */
using System;
using System.Windows;

namespace ImageTransAppForWindows
{
    public static class MyMessageBox
    {
        public static void MessageBox(string key)
        {
            String title = App.GetCurrentResourceDictionaryString("AppName");

            FormUtil.ShowMessageBox(App.GetCurrentResourceDictionaryString(key), title,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.None);
        }

        /// <summary>
        /// Asterisk has the same value as MessageBoxIcon.Information in Windows Forms.
        /// </summary>
        public static void InformationgMessageBox(string key)
        {
            String title = App.GetCurrentResourceDictionaryString("AppName");

            FormUtil.ShowMessageBox(App.GetCurrentResourceDictionaryString(key), title,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Exclamation is the Windows Forms warning icon.
        /// </summary>
        public static void WarningMessageBox(string key)
        {
            String title = App.GetCurrentResourceDictionaryString("AppName");

            FormUtil.ShowMessageBox(App.GetCurrentResourceDictionaryString(key), title,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Hand has the same value as MessageBoxIcon.Error and MessageBoxIcon.Stop.
        /// </summary>
        public static void ErrorMessageBox(string key)
        {
            String title = App.GetCurrentResourceDictionaryString("AppName");

            FormUtil.ShowMessageBox(App.GetCurrentResourceDictionaryString(key), title,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Hand);
        }

        public static MessageBoxResult YesNoCancelMessageBox(string key)
        {
            String title = App.GetCurrentResourceDictionaryString("AppName");

            // The Windows Forms result is converted by FormUtil.ConvMessageBoxResult, so callers
            // compare it against WPF MessageBoxResult values.
            return FormUtil.ConvMessageBoxResult((FormUtil.ShowMessageBox(App.GetCurrentResourceDictionaryString(key), title,
                System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                System.Windows.Forms.MessageBoxIcon.Exclamation)));
        }

    }
}

/*
 * Hands the settings window the app-wide font name list, read once at construction.
 */
using System.Collections.Generic;
using System.Windows;

namespace ImageTransAppForWindows
{
    class SettingsWindowViewModel
    {
        public IEnumerable<string> FontNameList { get; private set; }

        public SettingsWindowViewModel()
        {
            this.FontNameList = App.FontNameList;
        }
    }
}

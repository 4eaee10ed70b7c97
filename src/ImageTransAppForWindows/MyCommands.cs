/*
 * Holds the open, save and language commands as shared static instances, so bindings and triggers
 * can refer to the same objects.
 */
using System.Windows.Input;

namespace ImageTransAppForWindows
{
    public static class MyCommands
    {
        public static RoutedCommand OpenFileCommand = new RoutedCommand();
        public static RoutedCommand SaveFileCommand = new RoutedCommand();
        public static RoutedCommand LanguageCommand = new RoutedCommand();
    }
}

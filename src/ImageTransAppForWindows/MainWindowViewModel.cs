/*
 * Keeps the main window's state in ValueEx wrappers, such as the loaded image, the crop rectangles
 * and the view sizes, whose Value the window reads and sets. Setting AppLanguage passes the choice
 * to App.SetLanguage and then updates the two language flags.
 */
using ImageTransAppForWindows.Models;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ImageTransAppForWindows
{
    class MainWindowViewModel
    {
        public App.AppLanguage AppLanguage { 
            get { return App.Language; }
            set 
            {
                App.SetLanguage(value);
                // The flags follow App.Language as it stands after SetLanguage, not the incoming
                // value. Choosing English sets the English flag true and the Japanese flag false.
                IsAppLanguageEnglish.Value = (App.Language == App.AppLanguage.English);
                IsAppLanguageJapanese.Value = (App.Language == App.AppLanguage.Japanese);
            }
        }

        /// <summary>
        /// Each wrapper is created here, so its Value can be reached as soon as the view model
        /// exists.
        /// </summary>
        public ValueEx<BitmapSource> ImageData { get; set; } = new ValueEx<BitmapSource>();
        public ValueEx<BitmapSource> CropImageData { get; set; } = new ValueEx<BitmapSource>();
        public ValueEx<Rect> CropRect { get; set; } = new ValueEx<Rect>();
        public ValueEx<Rect> CropLineRect { get; set; } = new ValueEx<Rect>();
        public ValueEx<Rect> CropMaskRect { get; set; } = new ValueEx<Rect>();
        public ValueEx<Rect> ImageRect { get; set; } = new ValueEx<Rect>();
        public ValueEx<Size> ScrollViewSize { get; set; } = new ValueEx<Size>();
        public ValueEx<Size> ImageViewSize { get; set; } = new ValueEx<Size>();
        /// <summary>
        /// The private setter stops outside code from replacing the wrapper, though its Value can
        /// still be changed.
        /// </summary>
        public ValueEx<double> ImageScale { get; private set; } = new ValueEx<double>();
        public ValueEx<bool> CtrlEnableLoadImage { get; private set; } = new ValueEx<bool>();
        public ValueEx<bool> IsAppLanguageEnglish { get; private set; } = new ValueEx<bool>();
        public ValueEx<bool> IsAppLanguageJapanese { get; private set; } = new ValueEx<bool>();

        public MainWindowViewModel()
        {
            // Sets the language flags from the start; the language itself stays as it is.
            AppLanguage = App.Language;
        }
    }
}

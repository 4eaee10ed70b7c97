/*
 * Main window of a crop-and-send tool. It loads a picture, scales it to fit the scroll view,
 * places a 16:9 crop frame the user can drag, and rebuilds a 1920x1080 captioned image whenever
 * the crop, the caption or the text settings change. The state lives in MainWindowViewModel:
 * CropRect is in image pixels, while ImageRect, CropMaskRect and CropLineRect are in display units
 * multiplied by ImageScale. SetCropRect is the path that stores a new crop and refreshes both the
 * overlay and the output. Saving writes CropImageData to a file, and the transfer button hands it
 * to ProgressWindow.
 */
namespace ImageTransAppForWindows
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using ImageTransAppForWindows.Models;
	using Microsoft.Win32;

	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		// ------------------------------------------------------------------------
		// 定数
		// ------------------------------------------------------------------------
		private const int Dpi = 96;
		// 転送先の画像サイズ
		private const int DeviceImageWidth = 1920;
		private const int DeviceImageHeight = 1080;
		// 文字の余白
		private const int TextMarginWidth = 20;
		private const int TextMarginHeight = 20;
		// 切り取り枠の線の太さ (MainWindow.xaml の StrokeThickness)
		private const double CropLineThickness = 2;
		// JPEG の画質と最大サイズ
		private const int InitQuality = 90;
		private const int MaxFileSize = 1024 * 1024;
		private const int QualityInterval = 10;
		// 転送先のポート (stubs/DeviceStub の既定ポート) とタイムアウト(ms)
		private const int TransferPort = 50000;
		private const int TimeoutConnect = 3000;
		private const int TimeoutOkNg = 3000;
		private const int TimeoutTransfer = 5000;
		// マウスホイールによる拡大率
		private const double WheelZoom = 1.1;

		// ------------------------------------------------------------------------
		// メンバ変数
		// ------------------------------------------------------------------------
		private readonly SettingsWindow mSettingsWindow;
		// 切り取り枠のドラッグ開始位置と、そのときの枠
		private Point? mDragStart = null;
		private Rect mDragCropRect;

		/// <summary>
		/// Null until the constructor assigns DataContext, so any member access through it before
		/// that line would throw.
		/// </summary>
		private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

		public MainWindow()
		{
			InitializeComponent();

			DataContext = new MainWindowViewModel();
			// A zoom changes only the on-screen overlay, not the cropped output, so only
			// UpdateImageView runs here.
			ViewModel.ImageScale.PropertyChanged += (sender, e) => UpdateImageView();

			txtCaption.Text = App.Settings.Text;
			// このウィンドウの後に作るので、アプリの MainWindow にはならない
			mSettingsWindow = new SettingsWindow();
			// Any change to the text settings redraws the output image from the current crop.
			mSettingsWindow.MyCallbackEvent += e => UpdateCropImage();

			// Attached in the constructor so that the SourceInitialized handler is in place before
			// the window gets its native handle.
			WindowPlacementKeeper.Attach(this, new MyWindowSettings());
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// コマンドラインで指定された画像を開く
			if (App.CommandLineArgs != null)
			{
				// Only the first argument is opened.
				OpenImage(App.CommandLineArgs[0]);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// 隠れている設定ウィンドウも閉じる
			App.AppClosing = true;
			// The flag is set before Close, so it is already true while the settings window
			// handles its own closing.
			mSettingsWindow.Close();
		}

		private void OpenFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = new OpenFileDialog
			{
				InitialDirectory = App.Settings.LoadPath,
				Filter = App.GetCurrentResourceDictionaryString("OpenFileFilter"),
			};
			// ShowDialog returns bool?, and both false and null count as cancelled.
			if (dialog.ShowDialog(this) == true)
			{
				OpenImage(dialog.FileName);
			}
		}

		private void OpenImage(string path)
		{
			if (!ImageUtil.IsValidImage(path))
			{
				MyMessageBox.ErrorMessageBox("DialogInvalidImage");
				return;
			}
			var image = ImageUtil.LoadImageToDpiAndAutoExifOrientate(path, Dpi);
			if (image == null)
			{
				// On a failed load, the current image, crop and folder stay as they were.
				return;
			}
			// The folder is remembered only after the image has loaded.
			App.Settings.LoadPath = Path.GetDirectoryName(path);

			ViewModel.ImageData.Value = image;
			// Saving is enabled through SaveFile_CanExecute, which reads this flag.
			ViewModel.CtrlEnableLoadImage.Value = true;

			// 表示領域に収まる拡大率
			var viewSize = ViewModel.ScrollViewSize.Value;
			// Example: a 4000x3000 image in an 800x500 view gives min(0.2, 0.1667) = 0.1667, so
			// the whole picture fits by its height.
			ViewModel.ImageScale.Value = Math.Min(viewSize.Width / image.PixelWidth, viewSize.Height / image.PixelHeight);

			// 転送先の縦横比で最大の枠を中央に置く
			int gcd = MathUtil.Gcd(DeviceImageWidth, DeviceImageHeight);
			// 1920 and 1080 share a gcd of 120, so the ratio is passed as 16:9.
			var cropSize = MathUtil.CorrectAspectRatio(image.PixelWidth, image.PixelHeight, DeviceImageWidth / gcd, DeviceImageHeight / gcd);
			double width = Math.Floor(cropSize.Width);
			double height = Math.Floor(cropSize.Height);
			// Flooring keeps the frame in whole pixels, which UpdateCropImage relies on when it
			// casts to int. Example: a 4000x2250 frame in a 4000x3000 image starts at (0, 375).
			SetCropRect(new Rect(Math.Floor((image.PixelWidth - width) / 2), Math.Floor((image.PixelHeight - height) / 2), width, height));
		}

		private void SaveFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ViewModel.CtrlEnableLoadImage.Value;
		}

		private void SaveFile_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = new SaveFileDialog
			{
				InitialDirectory = App.Settings.SavePath,
				Filter = App.GetCurrentResourceDictionaryString("SaveFileFilter"),
			};
			if (dialog.ShowDialog(this) != true)
			{
				return;
			}
			var image = ViewModel.CropImageData.Value;
			// 拡張子は Filter の順 (JPEG, PNG, BMP)
			switch (dialog.FilterIndex)
			{
				case 1:
					ImageUtil.SaveBitmapSourceToJpegFile(image, dialog.FileName, InitQuality);
					break;
				case 2:
					ImageUtil.SaveBitmapSourceToPngFile(image, dialog.FileName);
					break;
				// FilterIndex 3, and any other value, saves as BMP.
				default:
					ImageUtil.SaveBitmapSourceToBitmapFile(image, dialog.FileName);
					break;
			}
			// The folder is stored only after a file has been written.
			App.Settings.SavePath = Path.GetDirectoryName(dialog.FileName);
		}

		private void Language_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The command parameter must be an App.AppLanguage value, or this cast throws.
			ViewModel.AppLanguage = (App.AppLanguage)e.Parameter;
		}

		private void MenuTransferSetting_Click(object sender, RoutedEventArgs e)
		{
			new TransferSettingWindow { Owner = this }.ShowDialog();
		}

		private void MenuTextSetting_Click(object sender, RoutedEventArgs e)
		{
			// The same instance is reused on every open, so its state carries over between
			// openings.
			mSettingsWindow.Owner = this;
			mSettingsWindow.Show();
		}

		private void MenuVersion_Click(object sender, RoutedEventArgs e)
		{
			new VersionWindow { Owner = this }.ShowDialog();
		}

		private void ButtonTransfer_Click(object sender, RoutedEventArgs e)
		{
			var progressWindow = new ProgressWindow { Owner = this };
			progressWindow.SetImage(ViewModel.CropImageData.Value, InitQuality, MaxFileSize, QualityInterval);
			progressWindow.SetTransferAddress(App.Settings.TransferAddress, TransferPort);
			progressWindow.SetTransferTimeout(TimeoutConnect, TimeoutOkNg, TimeoutTransfer);
			progressWindow.ShowDialog();
		}

		private void TxtCaption_TextChanged(object sender, TextChangedEventArgs e)
		{
			// DrawText is given App.Settings, so the caption is stored there before the redraw.
			App.Settings.Text = txtCaption.Text;
			UpdateCropImage();
		}

		private void ScrollView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ViewModel.ScrollViewSize.Value = WpfUtil.GetRealSize(scrollView);
		}

		private void ImageView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// CropLine_MouseMove uses this displayed size to turn mouse movement into image
			// pixels.
			ViewModel.ImageViewSize.Value = WpfUtil.GetRealSize(imageView);
		}

		private void ScrollView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (ViewModel.ImageData.Value != null)
			{
				// Each wheel event multiplies or divides by 1.1, whatever its Delta size. Marking
				// the event handled stops the ScrollViewer from scrolling as well; with no image,
				// scrolling goes on as normal.
				ViewModel.ImageScale.Value *= (e.Delta > 0 ? WheelZoom : 1 / WheelZoom);
				e.Handled = true;
			}
		}

		private void CropLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Positions are taken relative to the window, and capturing the mouse keeps moves
			// arriving even when the pointer leaves the frame line.
			mDragStart = e.GetPosition(this);
			mDragCropRect = ViewModel.CropRect.Value;
			((UIElement)sender).CaptureMouse();
		}

		private void CropLine_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves made without a press, or after release, are ignored.
			if (mDragStart == null)
			{
				return;
			}
			// 画面上の移動量を画像のピクセルに換算し、枠を画像の中に留める
			var image = ViewModel.ImageData.Value;
			var viewSize = ViewModel.ImageViewSize.Value;
			Vector move = e.GetPosition(this) - mDragStart.Value;
			// Example: a 50 px drag to the right, with a 4000 px wide image shown 800 px wide,
			// moves the frame 250 image pixels. Offsets are measured from the drag start, so
			// rounding does not build up.
			double x = Math.Round(mDragCropRect.X + move.X * image.PixelWidth / viewSize.Width);
			double y = Math.Round(mDragCropRect.Y + move.Y * image.PixelHeight / viewSize.Height);
			// This keeps the whole frame inside the image; for example, with an image width of
			// 4000 and a frame width of 3200, x stays within 0 to 800.
			x = Math.Max(0, Math.Min(x, image.PixelWidth - mDragCropRect.Width));
			y = Math.Max(0, Math.Min(y, image.PixelHeight - mDragCropRect.Height));
			SetCropRect(new Rect(x, y, mDragCropRect.Width, mDragCropRect.Height));
		}

		private void CropLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			mDragStart = null;
			((UIElement)sender).ReleaseMouseCapture();
		}

		private void SetCropRect(Rect cropRect)
		{
			// Stored first, because both updates below read CropRect.
			ViewModel.CropRect.Value = cropRect;
			UpdateImageView();
			UpdateCropImage();
		}

		/// <summary>
		/// 現在の拡大率で画像、切り取り枠、その外側のマスクの位置を求める
		/// </summary>
		private void UpdateImageView()
		{
			var image = ViewModel.ImageData.Value;
			if (image == null)
			{
				return;
			}
			double scale = ViewModel.ImageScale.Value;
			// Display units: the image size multiplied by the zoom.
			ViewModel.ImageRect.Value = new Rect(0, 0, image.PixelWidth * scale, image.PixelHeight * scale);
			var maskRect = ViewModel.CropRect.Value;
			// Scale multiplies both position and size; for example, a crop at (100, 50) sized
			// 1600x900 at scale 0.25 becomes (25, 12.5) sized 400x225.
			maskRect.Scale(scale, scale);
			ViewModel.CropMaskRect.Value = maskRect;
			// 枠線は切り取る部分の外側に描く
			ViewModel.CropLineRect.Value = Rect.Inflate(maskRect, CropLineThickness, CropLineThickness);
		}

		/// <summary>
		/// 切り取り、転送先のサイズに合わせ、文字を描いた画像を作る
		/// </summary>
		private void UpdateCropImage()
		{
			var image = ViewModel.ImageData.Value;
			if (image == null)
			{
				return;
			}
			var crop = ViewModel.CropRect.Value;
			// The crop is cut from the full-resolution image. The int casts lose nothing, because
			// every crop rect is built from floored or rounded values.
			var cropImage = ImageUtil.CreateCropImage(image, new Size(image.PixelWidth, image.PixelHeight), new Point(0, 0),
				new Int32Rect((int)crop.X, (int)crop.Y, (int)crop.Width, (int)crop.Height), Dpi);
			// The result is always scaled to the device's 1920x1080, whatever the crop's pixel
			// size.
			var resizedImage = ImageUtil.CreateResizedImage(cropImage, DeviceImageWidth, DeviceImageHeight, 0, Dpi);
			// The text is drawn after resizing, so the margins apply in device pixels.
			ViewModel.CropImageData.Value = ImageUtil.DrawText(resizedImage, new Size(DeviceImageWidth, DeviceImageHeight), Dpi, App.Settings, TextMarginWidth, TextMarginHeight);
		}
	}
}

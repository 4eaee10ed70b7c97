/*
 * Shows a progress window that encodes one image to JPEG, sends it with DataTransfer.ImageTransfer
 * and closes itself once a result arrives. The caller must set the image, address and timeouts
 * through the three Set methods before showing it, because the transfer starts on first render.
 * Progress and result callbacks reach the UI through Dispatcher.Invoke. Progress goes into the
 * bound ViewModel, while a result picks a message box and closes the window. Cancel and
 * Window_Closed end the transfer by disposing it.
 */
namespace ImageTransAppForWindows
{
	using System;
	using System.Threading.Tasks;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media.Imaging;
	using System.Windows.Controls;

	/// <summary>
	/// ProgressWindow.xaml の相互作用ロジック
	/// </summary>
	internal class ViewModel
	{
		/// <summary>
		/// Bound as the window's DataContext; ImageTransferCallBackEvent writes each reported
		/// progress value here.
		/// </summary>
		public ValueEx<int> Progress { get; set; } = new ValueEx<int>();

		public ViewModel()
		{
		}
	}

	public partial class ProgressWindow : Window
	{
		// ------------------------------------------------------------------------
		// 定数
		// ------------------------------------------------------------------------
		private const string TAG = "ProgressWindow";

		// ------------------------------------------------------------------------
		// メンバ変数
		// ------------------------------------------------------------------------
		// 転送する画像情報
		private BitmapSource mTransferImage = null;
		private int mInitQuality;
		private int mMaxFileSize;
		private int mQualityInterval;
		// 転送先情報
		private string mTransferAddress;
		private int mTransferPort;
		private int mTimeoutConnect;
		private int mTimeoutOkNg;
		private int mTimeoutTransfer;
		// 通信クラスのオブジェクト
		private DataTransfer.ImageTransfer mImageTransfer = null;
		/// <summary>
		/// The Cancel button sets this so that a result arriving while or after the window closes
		/// shows no message.
		/// </summary>
		private bool isCancel = false;

		//------------------------------------------------------------
		/// <summary>
		/// DLLのインポート
		/// </summary>
		//------------------------------------------------------------
		[DllImport("user32.dll", SetLastError = true)]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		const int GWL_STYLE = -16;                      // スタイル設定
		const int WS_SYSMENU = 0x00080000;              // システムメニュー有り(アイコン、最小化ボタン 等）

		public ProgressWindow()
		{
			InitializeComponent();
			DataContext = new ViewModel();
		}

		private void Button_CancelClick(object sender, RoutedEventArgs e)
		{
			isCancel = true;
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// システムメニューの変更
			IntPtr hWnd = new WindowInteropHelper(this).Handle;
			int style = GetWindowLong(hWnd, GWL_STYLE);
			// Removing WS_SYSMENU also removes the title-bar close box, leaving Cancel as the way
			// out; it is done in Loaded because the window handle exists by then.
			SetWindowLong(hWnd, GWL_STYLE, style & ~WS_SYSMENU);
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// Starting in ContentRendered lets the window appear before encoding begins.
			StartImageTransfer();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			if (mImageTransfer != null)
			{
				try
				{
					// Disposing is how the transfer is stopped, both after Cancel and after the
					// automatic close; errors are ignored and the field is cleared.
					mImageTransfer.Dispose();
					mImageTransfer = null;
				}
				catch (Exception)
				{
				}
			}
		}

		private void StartImageTransfer()
		{
			isCancel = false;
			// 転送画像
			if (mTransferImage != null)
			{
				var jpegData = LibJpegUtil.CreateBitmapFrameToJpegDataAndSizeLimit(BitmapFrame.Create(mTransferImage), mInitQuality, mMaxFileSize, mQualityInterval);
				try
				{
					if (jpegData != null)
					{
						mImageTransfer = new DataTransfer.ImageTransfer(jpegData, mTransferAddress, mTransferPort, mTimeoutConnect, mTimeoutOkNg, mTimeoutTransfer);
						mImageTransfer.MyCallbackEvent += ImageTransferCallBackEvent;
						mImageTransfer.Start();
					}
					else
					{
						// Here and in the catch below, the window stays open after the message.
						this.Dispatcher.Invoke(() => MyMessageBox.MessageBox("DialogTransferError"));
					}
				}
				catch (Exception)
				{
					this.Dispatcher.Invoke(() => MyMessageBox.MessageBox("DialogTransferError"));
				}
			}
		}

		/// <summary>
		/// 一定時間後にWindowを閉じる
		/// </summary>
		/// <param name="window"></param>
		/// <param name="time"></param>
		private static async void DelayClose(Window window, int time)
		{
			await Task.Delay(time);
			window.Close();
		}

		/// <summary>
		/// Ok and Cancel show nothing; NoResponse1, NoResponse2 and Error show the result's text as
		/// an error; Complete shows its text as a plain message; Transfer shows the error status
		/// text, as a plain message when that status is Cancel. Any other result leaves the text
		/// empty and shows nothing. In every case the window then closes, so for example a Transfer
		/// result with Cancel status gives one plain box and then the close.
		/// </summary>
		private void CallBackResult(DataTransfer.Result result, DataTransfer.ErrorStatus errorStatus)
		{
			bool isMessageBox = true;
			string messageBoxStr = "";
			bool isErrorMessageBox = true;

			if (result == DataTransfer.Result.Ok || result == DataTransfer.Result.Cancel)
			{
				isMessageBox = false;
			}
			else if (result == DataTransfer.Result.NoResponse1 || result == DataTransfer.Result.NoResponse2 || result == DataTransfer.Result.Error)
			{
				messageBoxStr = result.Resource;
			}
			else if (result == DataTransfer.Result.Complete)
			{
				messageBoxStr = result.Resource;
			}
			else if (result == DataTransfer.Result.Transfer)
			{
				messageBoxStr = errorStatus.Resource;
			}


			if (result == DataTransfer.Result.Complete || errorStatus == DataTransfer.ErrorStatus.Cancel)
			{
				isErrorMessageBox = false;
			}

			if (isMessageBox && messageBoxStr != "")
			{
				if (isErrorMessageBox)
				{
					this.Dispatcher.Invoke(() => MyMessageBox.ErrorMessageBox(messageBoxStr));
				}
				else
				{
					this.Dispatcher.Invoke(() => MyMessageBox.MessageBox(messageBoxStr));
				}
			}

			// 即終了
			this.Dispatcher.Invoke(() => Close());
		}


		private void ImageTransferCallBackEvent(DataTransfer.ImageTransfer.MyEventArgs e)
		{
			switch (e.Type)
			{
				case DataTransfer.CallBackType.Progress:
					this.Dispatcher.Invoke(() => (this.DataContext as ViewModel).Progress.Value = e.Progress);
					break;
				case DataTransfer.CallBackType.Result:
					if (!isCancel)
					{
						CallBackResult(e.Result, e.ErrorStatus);
					}
					break;
			}
		}

		/// <summary>
		/// These values go unchanged to LibJpegUtil when the transfer starts.
		/// </summary>
		public void SetImage(BitmapSource image, int initQuality, int maxFileSize, int qualityInterval)
		{
			mTransferImage = image;
			mInitQuality = initQuality;
			mMaxFileSize = maxFileSize;
			mQualityInterval = qualityInterval;
		}

		public void SetTransferAddress(string address, int port)
		{
			mTransferAddress = address;
			mTransferPort = port;
		}

		public void SetTransferTimeout(int timeoutConnect, int timeoutOkNg, int timeoutTransfer)
		{
			mTimeoutConnect = timeoutConnect;
			mTimeoutOkNg = timeoutOkNg;
			mTimeoutTransfer = timeoutTransfer;
		}
	}
}

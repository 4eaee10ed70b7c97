/*
 * Edits the transfer address: the constructor copies App.Settings.TransferAddress into the bound
 * view model, and OK copies the edited value back before closing, so closing any other way
 * discards the edit.
 */
namespace ImageTransAppForWindows
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// TransferSettingWindow.xaml の相互作用ロジック
	/// </summary>
	internal class TransferSettingWindowViewModel
	{
		/// <summary>
		/// Holds the address while it is being edited.
		/// </summary>
		public ValueEx<string> TransferAddress { get; set; } = new ValueEx<string>();

		public TransferSettingWindowViewModel()
		{
		}
	}

	public partial class TransferSettingWindow : Window
	{
		private TransferSettingWindowViewModel GetDataContext()
		{
			return (TransferSettingWindowViewModel)DataContext;
		}

		public TransferSettingWindow()
		{
			InitializeComponent();

			DataContext = new TransferSettingWindowViewModel();
			GetDataContext().TransferAddress.Value = App.Settings.TransferAddress;
		}

		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			App.Settings.TransferAddress = GetDataContext().TransferAddress.Value;
			this.Close();
		}
	}
}

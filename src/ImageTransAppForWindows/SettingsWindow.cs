/*
 * Edits font, position, color and border settings, writing each change straight into App.Settings
 * and raising MyCallbackEvent with true so a subscriber can refresh. Closing only hides the window
 * unless App.AppClosing is set, so one instance is reused and WindowShowState tracks whether it is
 * on screen. The font combo box lists display names from App.FontDictionary. Two helpers map
 * between those names and FontFamily objects, falling back to the system default font name. The
 * numeric combo boxes accept digits only and clamp to fixed ranges.
 */
namespace ImageTransAppForWindows
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.ComponentModel;
	using System.Linq;

	public partial class SettingsWindow : Window
	{
		// ------------------------------------------------------------------------
		// メンバ変数
		// ------------------------------------------------------------------------
		// フォントサイズ
		private const int FontSizeMin = 1;
		private const int FontSizeMax = 200;
		// 枠線サイズ
		private const int BorderSizeMin = 0;
		private const int BorderSizeMax = 20;
		// ウィンドウが表示されたらTrue
		public bool WindowShowState { get; private set; } = false;

		public SettingsWindow()
		{
			InitializeComponent();

			// バインディングの指定
			DataContext = new SettingsWindowViewModel();

			// 設定ファイルから各要素位置を求めてコンボボックスの先頭を指定
			cbPosition.SelectedIndex = App.Settings.Position;

			// フォントサイズ、太字、斜体、色
			cbFontSize.Text = App.Settings.FontSize.ToString();
			chkBold.IsChecked = App.Settings.FontBold;
			chkItalic.IsChecked = App.Settings.FontItalic;
			btnFontColor.Background = new SolidColorBrush(ImageUtil.StringToColor(App.Settings.FontColor));

			// 枠線サイズ
			cbBorderSize.Text = App.Settings.BorderSize.ToString();
			btnBorderColor.Background = new SolidColorBrush(ImageUtil.StringToColor(App.Settings.BorderColor));

			// フォントの設定
			cbFont.SelectedItem = GetFontFamilyToCurrentName(new FontFamily(App.Settings.Font));
			// The editable text box is a template part that can only be found once the template is
			// applied, hence the lookup in Loaded.
			cbFont.Loaded += (a, b) =>
			{
				TextBox textBox = cbFont.Template.FindName("PART_EditableTextBox", cbFont) as TextBox;
				if (textBox != null)
				{
					textBox.LostFocus += CbFont_LostFocus;
				}
			};
		}

		/// <summary>
		/// This hides Window.Show so that WindowShowState gets set; a call made through a Window
		/// reference goes to the base method instead.
		/// </summary>
		public void Show()
		{
			base.Show();
			WindowShowState = true;
		}

		private string GetFontFamilyToCurrentName(FontFamily font)
		{
			var str = System.Drawing.SystemFonts.DefaultFont.Name;

			if (App.FontDictionary.ContainsValue(font))
			{
				// Reverse lookup by FontFamily equality; the first matching key wins.
				str = App.FontDictionary.First(x => x.Value.Equals(font)).Key;
			}

			return str;
		}

		private FontFamily GetCurrentNameToFontFamily(string str)
		{
			var fontFamily = new FontFamily(System.Drawing.SystemFonts.DefaultFont.Name);

			// An unknown name gives the default font, so the result is never null.
			if (App.FontDictionary.TryGetValue(str, out FontFamily font))
			{
				fontFamily = font;
			}

			return fontFamily;
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Maximized)
			{
				// Maximizing is undone at once.
				WindowState = WindowState.Normal;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (!App.AppClosing)
			{
				e.Cancel = true;
				this.Hide();
				WindowShowState = false;
			}
		}

		private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (sender is ComboBox)
			{
				ComboBox comboBox = (ComboBox)sender;
				// Rejects the keystroke when the current text plus the new text holds any
				// non-digit: "12" followed by "5" gives "125" and passes, while "-" is blocked.
				// The new text is checked as if appended at the end, wherever the caret is.
				Regex regEx = new Regex("[^0-9]+");
				string str = comboBox.Text + e.Text;
				e.Handled = regEx.IsMatch(str);
			}
		}

		/// <summary>
		/// Subscribers receive MyEventArgs with Data true on every settings change made in this
		/// window.
		/// </summary>
		public delegate void MyEventHandler(MyEventArgs e);
		public event MyEventHandler MyCallbackEvent;

		public class MyEventArgs : EventArgs
		{
			public readonly bool _data;
			public MyEventArgs(bool data)
			{
				this._data = data;
			}
			public bool Data
			{
				get { return _data; }
			}
		}

		private void SetData(bool data)
		{
			// With no subscriber, the change is only stored.
			if (MyCallbackEvent != null)
			{
				// 呼び出し先へのデータを受け渡す
				MyCallbackEvent(new MyEventArgs(data));
			}
		}

		private void BtnFontColor_Click(object sender, RoutedEventArgs e)
		{
			var defaultColor = ImageUtil.StringToColor(App.Settings.FontColor);
			var recentColor = App.Settings.GetRecentColor();

			// The recent-color list is passed by ref so the picker can update it, then saved back;
			// SetData fires on every click.
			var pickColor = FormUtil.ColorPicker(defaultColor, ref recentColor);

			App.Settings.FontColor = ImageUtil.ColorToString(pickColor);
			App.Settings.SetRecentColor(recentColor);

			btnFontColor.Background = new SolidColorBrush(ImageUtil.StringToColor(App.Settings.FontColor));
			SetData(true);
		}

		private void BtnBorderColor_Click(object sender, RoutedEventArgs e)
		{
			var defaultColor = ImageUtil.StringToColor(App.Settings.BorderColor);
			var recentColor = App.Settings.GetRecentColor();

			var pickColor = FormUtil.ColorPicker(defaultColor, ref recentColor);

			App.Settings.BorderColor = ImageUtil.ColorToString(pickColor);
			App.Settings.SetRecentColor(recentColor);

			btnBorderColor.Background = new SolidColorBrush(ImageUtil.StringToColor(App.Settings.BorderColor));
			SetData(true);
		}

		private void CbPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox)
			{
				ComboBox cbPosition = (ComboBox)sender;

				App.Settings.Position = cbPosition.SelectedIndex;
				SetData(true);
			}
		}

		private void ComboBoxCancelSelected(ComboBox comboBox)
		{
			// 文字列選択解除
			var o = comboBox.Template.FindName("PART_EditableTextBox", comboBox);
			if (o is TextBox)
			{
				var textBox = (TextBox)o;
				// Queued on the dispatcher so it runs after the combo box finishes its own
				// handling of the key.
				this.Dispatcher.InvokeAsync(() => { textBox.Select(textBox.Text.Length, 0); });
			}
		}

		private void CbFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox)
			{
				ComboBox comboBox = (ComboBox)sender;
				try
				{
					// A null SelectedItem makes TryGetValue throw, and the catch leaves the
					// setting unchanged.
					if (GetCurrentNameToFontFamily((String)comboBox.SelectedItem) is FontFamily font)
					{
						App.Settings.Font = font.Source;
						SetData(true);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private void CbFontSelectItem(string text)
		{
			try
			{
				// Text that names no known font leaves Settings.Font alone; the finally resets the
				// selection to the stored font's display name either way, so the box never keeps
				// an unknown name.
				if (App.FontDictionary.TryGetValue(text, out FontFamily font))
				{
					App.Settings.Font = font.Source;
					SetData(true);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				cbFont.SelectedItem = GetFontFamilyToCurrentName(new FontFamily(App.Settings.Font));
			}
		}

		private void CbFont_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				if (sender is ComboBox)
				{
					ComboBox comboBox = (ComboBox)sender;
					CbFontSelectItem(comboBox.Text);
					ComboBoxCancelSelected(comboBox);
				}
			}
		}

		private void CbFont_LostFocus(object sender, RoutedEventArgs e)
		{
			if (sender is TextBox)
			{
				TextBox textBox = (TextBox)sender;
				CbFontSelectItem(textBox.Text);
			}
		}

		private void CbFontSize_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is ComboBox)
			{
				ComboBox comboBox = (ComboBox)sender;
				if (int.TryParse(comboBox.Text, out int number))
				{
					if (number < FontSizeMin)
					{
						// For example "0" becomes 1 and "250" becomes 200; text that is not a
						// number changes nothing.
						comboBox.Text = FontSizeMin.ToString();
						App.Settings.FontSize = FontSizeMin;
					}
					else if (FontSizeMax < number)
					{
						comboBox.Text = FontSizeMax.ToString();
						App.Settings.FontSize = FontSizeMax;
					}
					else
					{
						App.Settings.FontSize = number;
					}
					SetData(true);
				}
			}
		}

		private void ChkBold_Check(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				CheckBox chkBold = (CheckBox)sender;
				// An indeterminate state counts as false.
				App.Settings.FontBold = chkBold.IsChecked.GetValueOrDefault();
				SetData(true);
			}
		}

		private void ChkItalic_Check(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox)
			{
				CheckBox chkItalic = (CheckBox)sender;
				App.Settings.FontItalic = chkItalic.IsChecked.GetValueOrDefault();
				SetData(true);
			}
		}

		private void CbBorderSize_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is ComboBox)
			{
				ComboBox comboBox = (ComboBox)sender;
				if (int.TryParse(comboBox.Text, out int number))
				{
					if (number < BorderSizeMin)
					{
						// Same clamping over 0 to 20, so "35" becomes 20.
						comboBox.Text = BorderSizeMin.ToString();
						App.Settings.BorderSize = BorderSizeMin;
					}
					else if (BorderSizeMax < number)
					{
						comboBox.Text = BorderSizeMax.ToString();
						App.Settings.BorderSize = BorderSizeMax;
					}
					else
					{
						App.Settings.BorderSize = number;
					}
					SetData(true);
				}
			}
		}
	}
}

/*
 * Shows the assembly version as major.minor, with the minor part padded to two digits so 1.5 reads
 * "1.05", plus a library text from resources.
 */
namespace ImageTransAppForWindows
{
	using System;
	using System.Windows;
	using System.Reflection;

	/// <summary>
	/// VersionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class VersionWindow : Window
	{
		public VersionWindow()
		{
			InitializeComponent();

			Version ver = Assembly.GetExecutingAssembly().GetName().Version;
			textVer.Text = ver.Major.ToString() + "." + ver.Minor.ToString("00");

			libJpegDotNet.Text = Properties.Resources.LibJpegDotNET;
		}


	}
}

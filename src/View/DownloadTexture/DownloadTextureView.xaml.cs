using System.Windows;
using System.Windows.Controls;

namespace Evleria.Galrolix.TextureGenerator.View.DownloadTexture
{
	/// <summary>
	/// Interaction logic for DownloadTextureView.xaml
	/// </summary>
	public partial class DownloadTextureView : UserControl
	{
		public DownloadTextureView()
		{
			// Builds the control from its XAML; named child elements are null until this runs.
			InitializeComponent();
		}
	}
}

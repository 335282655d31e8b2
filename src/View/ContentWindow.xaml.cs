using System.Windows;
using System.Windows.Controls;

namespace Evleria.Galrolix.TextureGenerator.View
{
	/// <summary>
	/// Interaction logic for ContentWindow.xaml
	/// </summary>
	public partial class ContentWindow : Window
	{
		public ContentWindow()
		{
			// Loads the XAML-defined layout; named elements exist only after this call.
			InitializeComponent();
		}
	}
}

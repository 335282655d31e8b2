using System.Windows;
using System.Windows.Controls;

namespace Evleria.Galrolix.TextureGenerator.View.Consent
{
	/// <summary>
	/// Interaction logic for ConsentWindow.xaml
	/// </summary>
	public partial class ConsentWindow : Window
	{
		public ConsentWindow()
		{
			// Loads the window's XAML layout; keep it first so later code sees constructed
			// elements.
			InitializeComponent();
		}
	}
}

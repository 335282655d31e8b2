using System.Windows;
using System.Windows.Controls;

namespace Evleria.Galrolix.TextureGenerator.View.RemovedTextures
{
	/// <summary>
	/// Interaction logic for RemovedTexturesView.xaml
	/// </summary>
	public partial class RemovedTexturesView : UserControl
	{
		public RemovedTexturesView()
		{
			// Builds the control from its XAML; run before touching any named child elements.
			InitializeComponent();
		}
	}
}

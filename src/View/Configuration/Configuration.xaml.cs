/*
 * Code-behind for a WPF user control whose elements, defined in its markup, are created when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evleria.Galrolix.TextureGenerator.View.Configuration
{
	/// <summary>
	/// Interaction logic for Configuration.xaml
	/// </summary>
	public partial class Configuration : UserControl
	{
		public Configuration()
		{
			// Named elements from the markup stay null until this call creates them.
			InitializeComponent();
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
	}
}

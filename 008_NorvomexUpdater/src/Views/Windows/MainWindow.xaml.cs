/*
 * Window whose only code loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Updater.Views.Windows
{
	public partial class MainWindow
	{
		public MainWindow()
		{
			InitializeComponent();	
		}
	}
}

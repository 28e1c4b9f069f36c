/*
 * Main window code-behind; it does nothing but load its XAML.
 */
using System.Windows;

namespace Backoffice.UI;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}

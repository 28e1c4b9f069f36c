/*
 * Code-behind that only loads the production confirmation view's XAML.
 */
using System.Windows.Controls;

namespace Shared.Client.Wpf.Views;

public partial class ProductionConfirmationView : UserControl
{
    public ProductionConfirmationView()
    {
        InitializeComponent();
    }
}

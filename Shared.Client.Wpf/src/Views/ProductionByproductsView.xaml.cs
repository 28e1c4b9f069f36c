/*
 * Code-behind that only loads the production by-products view's XAML.
 */
using System.Windows.Controls;

namespace Shared.Client.Wpf.Views;

public partial class ProductionByproductsView : UserControl
{
    public ProductionByproductsView()
    {
        InitializeComponent();
    }
}

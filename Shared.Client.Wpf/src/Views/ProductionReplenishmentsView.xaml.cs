/*
 * Code-behind that only loads the production replenishments view's XAML.
 */
using System.Windows.Controls;

namespace Shared.Client.Wpf.Views;

public partial class ProductionReplenishmentsView : UserControl
{
    public ProductionReplenishmentsView()
    {
        InitializeComponent();
    }
}

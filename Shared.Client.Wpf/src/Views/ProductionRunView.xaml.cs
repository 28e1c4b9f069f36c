/*
 * Code-behind that only loads the production run view's XAML.
 */
using System.Windows.Controls;

namespace Shared.Client.Wpf.Views;

public partial class ProductionRunView : UserControl
{
    public ProductionRunView()
    {
        InitializeComponent();
    }
}

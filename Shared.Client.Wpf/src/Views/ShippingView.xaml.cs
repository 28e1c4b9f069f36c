/*
 * Code-behind that only loads the shipping view's XAML.
 */
using System.Windows.Controls;

namespace Shared.Client.Wpf.Views;

public partial class ShippingView : UserControl
{
    public ShippingView()
    {
        InitializeComponent();
    }
}

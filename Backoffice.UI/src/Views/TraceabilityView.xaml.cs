using System.Windows;
using System.Windows.Controls;
using Backoffice.UI.ViewModels;

namespace Backoffice.UI.Views;

public partial class TraceabilityView : UserControl
{
    public TraceabilityView()
    {
        InitializeComponent();
    }

    // TreeView.SelectedItem is read-only, so the selection is handed to the view model here.
    private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        ((TraceabilityVM)DataContext).SelectedRow = e.NewValue;
    }
}

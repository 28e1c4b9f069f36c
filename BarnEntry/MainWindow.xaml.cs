using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.ViewModels;
using Shared.Client.Wpf.ViewModels;
using Shared.Client.Wpf.Views;
using Shared.Wpf.Interfaces;

namespace BarnEntry;

public partial class MainWindow : Window
{
    private readonly StringBuilder _scan = new();

    public MainWindow(IServiceProvider services)
    {
        InitializeComponent();
        RunTab.Content = new ProductionRunView { DataContext = services.GetRequiredService<ProductionRunViewModel>() };
        ReplenishmentsTab.Content = new ProductionReplenishmentsView { DataContext = services.GetRequiredService<ProductionReplenishmentsViewModel>() };
        ConfirmationTab.Content = new ProductionConfirmationView { DataContext = services.GetRequiredService<ProductionConfirmationViewModel>() };
        ByproductsTab.Content = new ProductionByproductsView { DataContext = services.GetRequiredService<ProductionByproductsViewModel>() };
        ShippingTab.Content = new ShippingView { DataContext = services.GetRequiredService<ShippingViewModel>() };
    }

    private object? ShownScreen => ((Tabs.SelectedItem as TabItem)?.Content as FrameworkElement)?.DataContext;

    // Each screen loads once, when it is first shown; the first one once the window has loaded, where its messages can open.
    private async void OnLoaded(object sender, RoutedEventArgs e) => await InitializeShownScreenAsync();

    private async void OnTabChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.OriginalSource == Tabs && IsLoaded)
            await InitializeShownScreenAsync();
    }

    private async Task InitializeShownScreenAsync()
    {
        if (ShownScreen is ViewModelBase screen)
            await screen.EnsureInitializedAsync();
    }

    // The scanner is a keyboard wedge: its text ends with Enter and goes to the shown screen, unless a text box is being typed in.
    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (e.OriginalSource is not TextBox)
            _scan.Append(e.Text.TrimEnd('\r', '\n'));
    }

    private async void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || _scan.Length == 0)
            return;
        var text = _scan.ToString();
        _scan.Clear();
        e.Handled = true;
        if (ShownScreen is ITextInputHandler handler)
            await handler.HandleTextInputAsync(text);
    }
}

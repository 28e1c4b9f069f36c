using System.Windows.Controls;

namespace Backoffice.UI.UserControls;

/// <summary>
/// Interaction logic for EntityDetailBar.xaml
/// </summary>
public partial class EntityDetailBar : UserControl
{
    public EntityDetailBar()
    {
        // Any code using elements named in the XAML must follow this call.
        InitializeComponent();
    }
}

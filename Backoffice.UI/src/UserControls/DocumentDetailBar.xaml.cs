using System.Windows.Controls;

namespace Backoffice.UI.UserControls;

/// <summary>
/// Interaction logic for DocumentDetailBar.xaml
/// </summary>
public partial class DocumentDetailBar : UserControl
{
    public DocumentDetailBar()
    {
        // Loads the XAML layout; named child elements stay null until this runs.
        InitializeComponent();
    }
}

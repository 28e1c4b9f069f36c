using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Util;
using System.Windows;

namespace Shared.Client.Wpf.TerminalDialogs;

/// <summary>
/// Shows the grader's settings: lanes, locations and equipment by zone.
/// </summary>
public partial class EggGraderSettingsDialog
{
    public EggGraderSettingsDialog(Guid eggGraderId)
    {
        InitializeComponent();
        Loaded += async (_, _) => DataContext = await ServiceLocator.GetRequiredService<IEggGraderService>().FindByIdAsync(eggGraderId, EggGraderUtil.EditIncludes);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}

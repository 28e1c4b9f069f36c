/*
 * Runs an egg grader product search inside a dialog; the view model gets optional includes, and
 * its RequestClose stores the product in Result and hasResult as DialogResult.
 */
using Shared.Data.Entities;
using Shared.Client.ViewModels;

namespace Shared.Client.Wpf.TerminalDialogs {
    /// <summary>
    /// Lógica de interacción para EggGraderProductSearchDialog.xaml
    /// </summary>
    public partial class EggGraderProductSearchDialog {
        public EggGraderProduct Result;
        public EggGraderProductSearchDialog(string[] includes = null) {
            // The view model is the DataContext before InitializeComponent, so bindings see it
            // when the markup loads.
            var vm = new EggGraderProductSearchViewModel(includes);
            this.DataContext = vm;
            vm.RequestClose += ViewModel_RequestClose;
            InitializeComponent();
        }

        private void ViewModel_RequestClose(bool hasResult, EggGraderProduct result) {
            this.Result = result;
            this.DialogResult = hasResult;
        }
    }
}

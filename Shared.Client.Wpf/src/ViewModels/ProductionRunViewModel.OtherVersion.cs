/*
 * Partial view model for a production run screen. It holds observable state for the run, its
 * products, supplies, replenishments and consumables along with their collection views, and turns
 * user commands into calls on production, production-run, serial-data and reporting services. Most
 * commands follow one path: read the current selection, optionally show a modal dialog through the
 * messenger and stop if the user cancels, then await a service call and log or show a failed
 * DbQueryResult. Selection properties re-evaluate the CanExecute predicates of their commands, and
 * those predicates gate start, pause and finish on the Stopped values of the run and the selected
 * product. The view model passes itself as the text input handler to the replenishment and
 * consumable dialogs.
 */
using CloneExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Client.ViewModels;
using Shared.Common.Extensions;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Reporting;
using Shared.Services.Contracts;
using Shared.Services.Contracts.Services;
using Shared.Services.Models;
using Shared.Utilities;
using Shared.Utilities.Extensions;
using Shared.Wpf.Interfaces;
using Shared.Wpf.Services.Contracts;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using System.Windows;

using System.Windows.Media;

using DbQueryResultSingleton = Shared.Wpf.Services.DbQueryResultSingleton;

using System.Windows.Data;
using Shared.Wpf.Extensions;
using QR;


namespace Shared.Client.Wpf.ViewModels
{
    public partial class ProductionRunViewModel : ViewModelBase, ITextInputHandler
    {
        /// <summary>
        /// Egg grader whose category, production category and production types are edited through
        /// the settings dialog and then optionally persisted for the run.
        /// </summary>
        [ObservableProperty]
        public partial EggGrader EggGrader { get; set; }

        /// <summary>
        /// Assigning a new run model re-evaluates whether the egg grader settings command can run.
        /// Changing properties inside the same model, such as Stopped, does not trigger this
        /// re-evaluation.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ShowEggGraderSettingsCommand))]
        [MemberNotNull(nameof(productionRunModel))]
        public partial ProductionRunModel ProductionRunModel { get; set; }

        [ObservableProperty]
        [MemberNotNull(nameof(eggProductionSystems))]
        public partial ObservableCollection<EggProductionSystem> EggProductionSystems { get; set; }

        /// <summary>
        /// Set of product ids that have replenishments. Only assigning a new set runs the change
        /// handler below; adding to or clearing the existing set in place does not.
        /// </summary>
        [ObservableProperty]
        [MemberNotNull(nameof(productionRunProductsWithReplenishments))]
        public partial HashSet<Guid> ProductionRunProductsWithReplenishments { get; set; } = new();

        /// <summary>
        /// Runs after a new set is assigned and copies membership onto each product's
        /// HasReplenishments flag, so the grid can show it without looking up the set. For example,
        /// with products A and B and a set holding only A's id, A becomes true and B becomes false.
        /// </summary>
        partial void OnProductionRunProductsWithReplenishmentsChanged(HashSet<Guid> oldValue, HashSet<Guid> newValue)
        {
            foreach(var product in this.ProductionRunModel.ProductionRunProducts)
            {
                // Products without an id cannot be matched against the set, so their flag keeps
                // whatever value it already had.
                if(product.Id is not null)
                {
                    product.HasReplenishments = newValue.Contains(product.Id.Value);
                }
            }
        }
        
        [ObservableProperty]
        [MemberNotNull(nameof(replenishments))]
        public partial ObservableCollection<ProductionReplenishmentLineModel> Replenishments { get; set; }

        [ObservableProperty]
        [MemberNotNull(nameof(consumables))]
        public partial ObservableCollection<ConsumableModel> Consumables { get; set; }

        /// <summary>
        /// Changing the selected replenishment re-evaluates both add and return.
        /// CanAddReplenishment depends on the collection count, so that predicate is refreshed here
        /// rather than when the collection changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(AddReplenishmentCommand))]
        [NotifyCanExecuteChangedFor(nameof(ReturnReplenishmentCommand))]
        public partial ProductionReplenishmentLineModel? SelectedReplenishment { get; set; }

        /// <summary>
        /// Changing the selected consumable re-evaluates the swap command, which needs a selection
        /// that has not been ordered.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SwapConsumableCommand))]
        public partial ConsumableModel? SelectedConsumable { get; set; }

        [ObservableProperty]
        public partial ListCollectionView ProductionRunProductsView { get; set; }

        [ObservableProperty]
        [MemberNotNull(nameof(replenishmentsView))]
        public partial ListCollectionView ReplenishmentsView { get; set; }

        [ObservableProperty]
        [MemberNotNull(nameof(consumablesView))]
        public partial ListCollectionView ConsumablesView { get; set; }

        /// <summary>
        /// Raising IsRunning also notifies the start and stop button visibilities and IsStopped,
        /// which are derived from this flag.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StartButtonVisibility))]
        [NotifyPropertyChangedFor(nameof(StopButtonVisibility))]
        [NotifyPropertyChangedFor(nameof(IsStopped))]
        public partial bool IsRunning { get; set; }

        [ObservableProperty]
        [MemberNotNull(nameof(mobaRunningStateText))]
        public partial string MobaRunningStateText { get; set; }

        /// <summary>
        /// Brush for the running-state text. StartProduction picks it from the safety circuit
        /// system in use.
        /// </summary>
        [ObservableProperty]
        [MemberNotNull(nameof(mobaRunningStateColor))]
        public partial Brush MobaRunningStateColor { get; set; }

        [ObservableProperty]
        public partial ListCollectionView ProductionRunSuppliesView { get; set; }

        /// <summary>
        /// The selected product feeds the finish, start, pause and print predicates, so each change
        /// re-evaluates all four of them.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(FinishProductionCommand))]
        [NotifyCanExecuteChangedFor(nameof(StartProductionCommand))]
        [NotifyCanExecuteChangedFor(nameof(PauseProductionCommand))]
        [NotifyCanExecuteChangedFor(nameof(PrintPackagingLabelCommand))]
        public partial ProductionRunProductModel? SelectedProductionRunProduct { get; set; }

        /// <summary>
        /// All four supply commands only need a selected supply, so they are re-evaluated together
        /// whenever the selection changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(RemoveSupplyCommand))]
        [NotifyCanExecuteChangedFor(nameof(MoveUpSupplyCommand))]
        [NotifyCanExecuteChangedFor(nameof(MoveDownSupplyCommand))]
        [NotifyCanExecuteChangedFor(nameof(ActivateSupplyCommand))]
        public partial ProductionRunSupplyModel? SelectedProductionRunSupply { get; set; }

        /// <summary>Gets or sets the selected visual tab index.</summary>
        [ObservableProperty]
        public partial int SelectedTabIndex { get; set; }

        /// <summary>
        /// Shows an informational message box and does nothing else. The async signature only lets
        /// the toolkit generate an async command.
        /// </summary>
        [RelayCommand]
        private async Task ShowProductionPlanMap()
        {
            MessageBox.Show("Not supported anymore because of a long-running bug.");
        }

        /// <summary>
        /// Opens the egg grader settings dialog, copies the confirmed values into EggGrader, and
        /// stores the grader for the run when the run is linked to a plan item.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanShowEggGraderSettings))]
        private async Task ShowEggGraderSettings()
        {
            // Gives the messenger a loaded window before the dialog request is sent.
            this.MessengerService.Window = RoutedEventHelper.GetLoadedInstance<Window>();

            EggGraderSettings eggGraderSettings = new(this.EggGrader);

            var eggGraderSettingsMsg = Messages.ShowDialogRequestMessage(eggGraderSettings, "Egg Grader Settings");
            this.MessengerService.Send(eggGraderSettingsMsg);

            // A false response means the dialog was cancelled, so the grader is left untouched and
            // nothing is stored.
            if (eggGraderSettingsMsg.Response == false)
            {
                return;
            }

            // The three updates are applied in memory first, so the object sent to the service
            // below already carries the new values.
            this.EggGrader.AddOrUpdateCategory(eggGraderSettings.Category);
            this.EggGrader.AddOrUpdateProductionCategory(eggGraderSettings.ProductionCategory);
            this.EggGrader.AddOrUpdateProductionTypes(eggGraderSettings.ProductionTypes);

            // The grader is written to the database only when the run has an id, belongs to a plan
            // item, and the grader's id differs from the run id.
            if(ProductionRunModel.Id is not null 
                && 
                this.EggGrader.Id != ProductionRunModel.Id 
                &&
                ProductionRunModel.ProductionPlanItemId is not null)
            {
                await this.ProductionService.CreateOrUpdateEggGraderByProductionRunIdAsync(ProductionRunModel.Id.Value, this.EggGrader);
            }
        }

        /// <summary>
        /// Enabled only for a persisted, non-volatile run that belongs to a plan item and has not
        /// been stopped.
        /// </summary>
        private bool CanShowEggGraderSettings()
        {
            return this.ProductionRunModel is not null
                &&
                this.ProductionRunModel.ProductionPlanItemId is not null
                &&
                this.ProductionRunModel.Id is not null
                &&
                this.ProductionRunModel.IsVolatile == false
                &&
                this.ProductionRunModel.Stopped == null;
        }

        /// <summary>
        /// Adds manually entered time and egg counts to the run's stored production result. If no
        /// result exists yet, it creates an all-zero result and returns without showing the dialog,
        /// so the user has to run the command again to add values.
        /// </summary>
        [RelayCommand]
        private async Task AddProduction()
        {
            // Clears the set in place. The change handler does not run, so the products'
            // HasReplenishments flags keep their current values.
            this.ProductionRunProductsWithReplenishments.Clear();
            
            DbQueryResultSingleton result = await this.ProductionRunService.GetProductionResultByProductionRunIdAsync(this.ProductionRunModel.Id);

            // A missing query result is treated as a case where production cannot be created here,
            // and the user is told so.
            if (result.DbQueryResult is null)
            {
                MessageBox.Show("You can only add time to a production. Create production is not possible.");

                return;
            }

            // A failed read is written to the application log, and the command stops before any
            // dialog is shown.
            if (result.DbQueryResult.IsSuccess is false)
            {
                string errorMessage = $"Unable to read the production result.{Environment.NewLine}Error message: {result.DbQueryResult.ReasonPhrase}.{Environment.NewLine}Content: {result.DbQueryResult.Content}";

                this.ExceptionHandlingService.HandleExceptionToApplicationLog(new(errorMessage));

                return;
            }

            if (result.Item is null)
            {
                // Creates the first result with every counter and the revision at zero. The values
                // from the dialog are only added on the next run of the command.
                DbQueryResult createResult = await this.ProductionRunService.CreateProductionResultAsync(new ProductionResult()
                {
                    ProductionRunId = (Guid)this.ProductionRunModel.Id,
                    AliveTime = 0,
                    DownTime = 0,
                    EggsGood = 0,
                    EggsBroken = 0,
                    EggsUnderweight = 0,
                    EggsOverweight = 0,
                    EggsDirty = 0,
                    EggsManual = 0,
                    EggsBlooded = 0,
                    Revision = 0
                });

                if (createResult.IsSuccess is false)
                {
                    string errorMessage = $"Unable to read the production result.{Environment.NewLine}Error message: {createResult.ReasonPhrase}.{Environment.NewLine}Content: {createResult.Content}";

                    this.ExceptionHandlingService.HandleExceptionToApplicationLog(new(errorMessage));
                }

                return;
            }

            // The dialog gets the run id and returns the time, the egg counts per category and a
            // description.
            ProductionAddTime productionAddTime = new(this.ProductionRunModel.Id);

            var addProductionTimeMsg = Messages.ShowDialogRequestMessage(productionAddTime, "Production add time");
            this.MessengerService.Send(addProductionTimeMsg);

            if (addProductionTimeMsg.Response == false)
            {
                return;
            }

            // Works on a clone so the unmodified original can be passed to the update alongside
            // the modified copy.
            ProductionResult modifiedResult = (ProductionResult) result.Item.Clone();

            // Each counter is increased by the dialog value. For example, AliveTime 3600 plus Time
            // 600 gives 4200, and EggsGood 1000 plus 250 gives 1250.
            modifiedResult.AliveTime += productionAddTime.Time;
            modifiedResult.EggsGood += productionAddTime.EggsGood;
            modifiedResult.EggsBroken += productionAddTime.EggsBroken;
            modifiedResult.EggsBlooded += productionAddTime.EggsBlooded;
            modifiedResult.EggsDirty += productionAddTime.EggsDirty;
            modifiedResult.EggsUnderweight += productionAddTime.EggsUnderweight;
            modifiedResult.EggsOverweight += productionAddTime.EggsOverweight;
            modifiedResult.EggsManual += productionAddTime.EggsManual;
            
            // Passes both the old and the new result, letting the service compare or version the
            // change.
            DbQueryResult modifyResult = await this.ProductionRunService.UpdateProductionResultAsync(result.Item, modifiedResult);

            if (modifyResult.IsSuccess is false)
            {
                string errorMessage = $"Unable to read the production result.{Environment.NewLine}Error message: {modifyResult.ReasonPhrase}.{Environment.NewLine}Content: {modifyResult.Content}";

                this.ExceptionHandlingService.HandleExceptionToApplicationLog(new(errorMessage));

                return;
            }

            // A correction record is created only when the alive time actually changed. With an
            // added time of 0 the counts are still updated, but no correction is written.
            if(result.Item.AliveTime != modifiedResult.AliveTime)
            {
                // The correction stores only the added time and the description, not the egg
                // counts.
                DbQueryResult createResult = await this.ProductionRunService.CreateProductionRunCorrectionAsync(new ProductionRunCorrection()
                {
                    ProductionRunId = (Guid)this.ProductionRunModel.Id,
                    Time = productionAddTime.Time,
                    Description = productionAddTime.Description,
                    Revision = 0
                });

                if(createResult.IsSuccess is false)
                {
                    string errorMessage = $"Unable to read the production result.{Environment.NewLine}Error message: {createResult.ReasonPhrase}.{Environment.NewLine}Content: {createResult.Content}";

                    this.ExceptionHandlingService.HandleExceptionToApplicationLog(new(errorMessage));

                    return;
                }

            }
        }

        /// <summary>
        /// Sets the stopped time for the run's id and logs a failure. No local state is changed
        /// here.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanFinishProduction))]
        private async Task FinishProduction()
        {
            DbQueryResult stopResult = await this.ProductionRunService.UpdateStoppedTimeAsync(this.ProductionRunModel.Id);

            if (stopResult.IsSuccess is false)
            {
                this.ExceptionHandlingService.HandleExceptionToApplicationLog(new($"Unable to finish the production.{Environment.NewLine}Error message: {stopResult.ReasonPhrase}.{Environment.NewLine}Content: {stopResult.Content}"));
            }
        }

        /// <summary>
        /// Finishing needs a non-volatile run that is not stopped and a selected product that is
        /// not stopped either. StartProduction requires the opposite state.
        /// </summary>
        private bool CanFinishProduction()
        {
            return this.ProductionRunModel.IsVolatile == false && this.ProductionRunModel.Stopped is null && this.SelectedProductionRunProduct is not null && this.SelectedProductionRunProduct.Stopped is null;
        }

        /// <summary>
        /// Asks the line to start by putting a start-requested line status. Only after a successful
        /// response does it mark the run as started and update the running indicator.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanStartProduction))]
        private async Task StartProduction()
        {
            // The status is addressed by the configured production line id, and its code is the
            // enum name of ProductionStartRequested.
            DbQueryResult dbQueryResult = await this.ProductionService.PutLineStatusAsync(new LineStatus()
            {
                Id = Application.ProductionSettings.ProductionLineId,
                Message = message,
                Code = ReportCode.ProductionStartRequested.ToString()
            });

            // Check the result of the query
            if (dbQueryResult.IsSuccess == false)
            {
                string messageBoxText = $"Uh-oh! Something is B.R.O.K.E.N. Please call [jdoe].{Environment.NewLine}Reason phrase: {dbQueryResult.ReasonPhrase}";

                // The exception and the content are appended only when present, so the error box
                // grows with whatever detail the result carries.
                if (dbQueryResult.Exception != null)
                {
                    messageBoxText += $"Exception: {Environment.NewLine}{dbQueryResult.Exception.ToString()}";
                }

                if (dbQueryResult.Content != null)
                {
                    messageBoxText += $"Content: {Environment.NewLine}{dbQueryResult.Content.ToString()}";
                }

                MessageBox.Show(messageBoxText: messageBoxText, caption: "Production is not stopped", button: MessageBoxButton.OK, icon: MessageBoxImage.Error);

                return;
            }

            // The run is marked as started locally only after the line status was accepted.
            this.ProductionRunModel.Start();

            this.IsRunning = true;
            this.MobaRunningStateText = "Moba is running (" + Application.ProductionSettings.ProductionLineAreaName + ")";
            // Maps each supported safety circuit system to its own brush. Any other value throws
            // InvalidOperationException after IsRunning and the text have already been set.
            this.MobaRunningStateColor = ApplicationServices.SafetyCircuitSystem is SafetyCircuitSystem.Safe21 ? Brushes.ForestGreen :
                                         ApplicationServices.SafetyCircuitSystem is SafetyCircuitSystem.Safemaster22 ? Brushes.DarkSlateBlue :
                                         ApplicationServices.SafetyCircuitSystem is SafetyCircuitSystem.Pilz ? Brushes.Orange :
                                         ApplicationServices.SafetyCircuitSystem is SafetyCircuitSystem.Safe22 ? Brushes.Firebrick : throw new InvalidOperationException("Unknown state: " + ApplicationServices.SafetyCircuitSystem.ToString());
        }

        /// <summary>
        /// Starting is allowed only when both the run and the selected product have a stopped time
        /// and the run is not volatile.
        /// </summary>
        private bool CanStartProduction()
        {
            return this.ProductionRunModel.IsVolatile == false && this.ProductionRunModel.Stopped is not null && this.SelectedProductionRunProduct is not null && this.SelectedProductionRunProduct.Stopped is not null;
        }

        /// <summary>
        /// Sets the selected product's stopped time, tells the serial data service to stop reading,
        /// disposes the status writer and clears IsRunning.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPauseProduction))]
        private async Task PauseProduction()
        {
            // Without a run id there is nothing to pause, so it only traces and returns.
            if(this.ProductionRunModel.Id is null)
            {
                Trace.WriteLine("The production run id is null.");

                return;
            }

            // With no selected product the stop update is skipped, but the serial reader, the
            // writer and IsRunning are still handled below.
            if (this.SelectedProductionRunProduct is not null)
            {
                DbQueryResult putStopResult = await this.ProductionRunService.UpdateStoppedTimeAsync((Guid)this.SelectedProductionRunProduct.Id!);

                if (putStopResult.IsSuccess is false)
                {
                    // A failed stop update throws instead of logging, so the serial port call, the
                    // writer disposal and the IsRunning reset are skipped.
                    throw new Exception(putStopResult.ToString());
                }
            }

            // Sends a read request with IsRunning false, using the port name and baud rate from
            // the settings.
            await this.SerialDataService.OpenReadAsync(new SerialPortDataReadRequest { IsRunning = false, PortName = ApplicationServices.Settings.PortName, BaudRate = ApplicationServices.Settings.BaudRate });

            // Dispose the writer
            this.StatusMessageWriter?.Dispose();

            // Clearing IsRunning also refreshes the start and stop button visibilities and
            // IsStopped.
            this.IsRunning = false;
        }

        /// <summary>
        /// Same conditions as finishing: a non-volatile, running run with a selected product that
        /// is still running.
        /// </summary>
        private bool CanPauseProduction()
        {
            return this.ProductionRunModel.IsVolatile == false && this.ProductionRunModel.Stopped is null && this.SelectedProductionRunProduct is not null && this.SelectedProductionRunProduct.Stopped is null;
        }

        /// <summary>
        /// Double-clicking a product row opens the count edit dialog, and only for a stopped run
        /// and a stopped product. It then updates the stopped time and the alive time for that
        /// product.
        /// </summary>
        [RelayCommand]
        private async Task ProductionGridDoubleClick()
        {
            // Any running state or a missing selection makes the double click do nothing.
            if (this.ProductionRunModel.Stopped is null
                ||
                this.SelectedProductionRunProduct is null
                ||
                this.SelectedProductionRunProduct.Stopped is null)
            {
                return;
            }

            this.MessengerService.Window = RoutedEventHelper.GetLoadedInstance<Window>();

            ProductionCountEdit productionCountEdit = new(this.SelectedProductionRunProduct);

            var productionCountEditMsg = Messages.ShowDialogRequestMessage(productionCountEdit, "Edit production count");
            this.MessengerService.Send(productionCountEditMsg);

            if (productionCountEditMsg.Response == false)
            {
                return;
            }

            // The stopped time is updated first. If that fails the alive time is not written.
            DbQueryResult stopResult = await this.ProductionRunService.UpdateStoppedTimeAsync(SelectedProductionRunProduct.Id);

            if (stopResult.IsSuccess is false)
            {
                this.ExceptionHandlingService.HandleExceptionToApplicationLog(new($"Unable to edit the production count.{Environment.NewLine}Error message: {stopResult.ReasonPhrase}.{Environment.NewLine}Content: {stopResult.Content}"));

                return;
            }

            // The edited alive time is cast to ulong before it is passed to the service.
            DbQueryResult aliveResult = await this.ProductionRunService.UpdateAliveTimeAsync(SelectedProductionRunProduct.Id, (ulong) productionCountEdit.AliveTime);

            if (aliveResult.IsSuccess is false)
            {
                this.ExceptionHandlingService.HandleExceptionToApplicationLog(new($"Unable to edit the production count.{Environment.NewLine}Error message: {aliveResult.ReasonPhrase}.{Environment.NewLine}Content: {aliveResult.Content}"));
            }
        }

        /// <summary>
        /// Builds the packaging label data for the selected product and hands it to the packaging
        /// service, which generates and prints the label image. IsBusy stays true for the whole
        /// operation and is reset in finally, even on an early return or an exception.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPrintPackagingLabel))]
        private async Task PrintPackagingLabel()
        {
            try
            {
                this.IsBusy = true;

                // The selected product's merged number must begin with this prefix. Otherwise the
                // user is told and nothing is printed.
                string mergedNumberPrefix = "8999";
                
                // Check if the product is from Moba
                if(this.SelectedProductionRunProduct.MergedNumber.StartsWith(mergedNumberPrefix) == false)
                {
                    MessageBox.Show($"The product is not from Moba. The merged number must start with {mergedNumberPrefix}.");
                    
                    return;
                }

                // Get an incremental number for the serial number
                IEnumerable<DataRow>? resultToday = await this.SqlConnectionService.GetResultsTodayAsync(new QueryHistoryRequest { ProductionRunId = ProductionRunModel.Id, ProductionLineId = Settings.ProductionLineId });

                // Trims the stored serial number, takes everything from index 18 to the end, and
                // parses it as an integer. It returns null when that part is empty or not numeric.
                static int? extractIncrementalNumber(string number)
                {
                    string incrementalNumber = number.Trim()[18..];

                    if (string.IsNullOrEmpty(incrementalNumber))
                    {
                        return null;
                    }

                    return int.TryParse(incrementalNumber, out int parsed) ? parsed : null;
                }

                // Max over nullable ints ignores nulls. If no row yields a number, or no rows come
                // back, the result is null.
                int? maxNumberToday = resultToday?.Max(t => extractIncrementalNumber(t.Field<string>("Serialnumber")));

                // The next counter is one past today's highest. For example, a maximum of 7 gives
                // 8, and null gives 1.
                int newNumberToday = maxNumberToday.IsNull() ? 1 : (int)maxNumberToday + 1;

                // The serial is the merged number, then today's date as yyyyMMdd, then the counter
                // padded to four digits, so a counter of 8 adds "0008".
                string serialNumber = this.SelectedProductionRunProduct.MergedNumber + DateTime.Now.ToString("yyyyMMdd") + newNumberToday.ToString("D4");

                // The minimum shelf life date printed on the label is six months from now, in
                // dd.MM.yyyy.
                string thtDate = DateTime.Now.AddMonths(6).ToString("dd.MM.yyyy");

                // Picks the hygienic mark by line area name. Two lines map to an empty mark, and
                // an unknown name throws before anything is printed.
                string hygienicMark = Settings.ProductionLineAreaName switch
                {
                    "Line 01" => "HU 03",
                    "Line 02" => "HU 09",
                    "Line 03" => "",
                    "Line 04" => "",
                    "Line 05" => "HU 05",
                    _ => throw new Exception($"Hygienic mark for {Settings.ProductionLineAreaName} not found."),
                };

                // The report name is the settings name and the hygienic mark joined by a dot.
                string name = $"{Settings.Name}.{hygienicMark}";

                // The datamatrix text joins fixed prefixes with the merged number, the serial
                // number, the date six months out as yyMMdd, and the content amount padded to five
                // digits (30 becomes "00030").
                ProductionRunProductPackagingReportDto reportDto = new()
                {
                    MergedNumber = this.SelectedProductionRunProduct.MergedNumber,
                    MinimumShelfLife = thtDate,
                    DatamatrixSerialNumber = "TR" + serialNumber,
                    DatamatrixText = 
                    "011" + this.SelectedProductionRunProduct.MergedNumber +
                    "21" + serialNumber +
                    "17" + DateTime.Now.AddMonths(6).ToString("yyMMdd") + 
                    "30" + this.SelectedProductionRunProduct.ContentAmount.ToString("D5"),
                    ProductName = this.SelectedProductionRunProduct.ProductName + this.SelectedProductionRunProduct.ProductVariety,
                    HygienicMark = hygienicMark
                };

                // Set the logging service to the same as the application logging service (sets the correct path)
                ApplicationLoggingService loggingService = new BaseApplicationLoggingService(ApplicationServices.Settings.ApplicationLogPath, this.MessengerService);

                // A dedicated services bundle shares the global exception handler and settings but
                // uses the logging service created just above.
                ApplicationServices services = new()
                {
                    ExceptionHandlingService = ApplicationServices.ExceptionHandlingService,
                    LoggingService = loggingService,
                    Settings = ApplicationServices.Settings
                };

                TransportUnitsPackagingService packagingService = new(services, reportDto);

                // The report is named from the line data, uses the TransportUnitsPackaging layout
                // with the single DTO as its data, and goes to the configured packaging label
                // printer.
                BaseReportOptions reportOptions = new(name, "TransportUnitsPackaging", new() { reportDto }, requestedPrinter: ApplicationServices.Settings.PackagingLabelPrinter);

                // Generation and printing are awaited inside the try, so IsBusy is reset only
                // after the label has been handled.
                await packagingService.GenerateAndPrintPackagingLabelImageAsync(ProductionRunModel.Id, reportOptions);
            }
            finally
            {
                this.IsBusy = false;  
            }   
        }

        /// <summary>
        /// Printing only needs a selected product. The merged number prefix is checked inside the
        /// command.
        /// </summary>
        private bool CanPrintPackagingLabel()
        {
            return this.SelectedProductionRunProduct is not null;
        }

        /// <summary>
        /// Lets the user pick a supply for the run's ingredient group and adds it to the run.
        /// Cancelling or confirming without a selection adds nothing.
        /// </summary>
        [RelayCommand]
        private async Task AddSupply()
        {
            // Reads the ingredient group id from the backing field rather than the property.
            SelectProductionSupply selectProductionSupply = new(this.productionRunModel.IngredientGroupId);

            var selectingMessage = Messages.ShowDialogRequestMessage(selectProductionSupply, "Select a supply");
            this.MessengerService.Send(selectingMessage);

            if(selectingMessage.Response == false)
            {
                return;
            }

            if(selectProductionSupply.SelectedProductionSupply is null)
            {
                return;
            }

            ProductionRunSupply supply = selectProductionSupply.SelectedProductionSupply;

            // Adds the supply using its id and expiration in days, with null for the last two
            // arguments.
            var addingResult = await this.ProductionRunService.AddSupplyAsync(this.ProductionRunModel.Id, supply.Id, supply.ExpirationInDays, null, null);

            if (addingResult.IsSuccess is false)
            {
                MessageBox.Show($"Unable to add supply.\r\n\r\nError message: {addingResult.ReasonPhrase}.\r\n\r\nContent: {addingResult.Content}");

                return;
            }
        }

        /// <summary>
        /// Deletes the selected supply by id and discards the result.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRemoveSupply))]
        private async Task RemoveSupply()
        {
            if(this.SelectedProductionRunSupply is null)
            {
                Trace.WriteLine("The parameter is null.");

                return;
            }

            _ = await this.ProductionRunService.DeleteSupplyAsync(this.SelectedProductionRunSupply.Id);
        }

        private bool CanRemoveSupply()
        {
            return this.SelectedProductionRunSupply is not null;
        }

        /// <summary>
        /// Moves the selected supply one place up through the service and keeps the result in a
        /// local variable.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanMoveUpSupply))]
        private async Task MoveUpSupply()
        {
            if(this.SelectedProductionRunSupply is null)
            {
                Trace.WriteLine("The parameter is null.");

                return;
            }

            DbQueryResult result = await this.ProductionRunService.MoveUpSupplyAsync(this.SelectedProductionRunSupply.Id);
        }

        private bool CanMoveUpSupply()
        {
            return this.SelectedProductionRunSupply is not null;
        }

        /// <summary>
        /// Moves the selected supply one place down through the service, in the same way as moving
        /// up.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanMoveDownSupply))]
        private async Task MoveDownSupply()
        {
            if(this.SelectedProductionRunSupply is null)
            {
                Trace.WriteLine("The parameter is null.");

                return;
            }

            DbQueryResult result = await this.ProductionRunService.MoveDownSupplyAsync(this.SelectedProductionRunSupply.Id);
        }

        private bool CanMoveDownSupply()
        {
            return this.SelectedProductionRunSupply is not null;
        }

        /// <summary>
        /// Marks the selected supply as active through the service.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanActivateSupply))]
        private async Task ActivateSupply()
        {
            if(this.SelectedProductionRunSupply is null)
            {
                Trace.WriteLine("The parameter is null.");

                return;
            }

            DbQueryResult result = await this.ProductionRunService.ActivateSupplyAsync(this.SelectedProductionRunSupply.Id);
        }

        private bool CanActivateSupply()
        {
            return this.SelectedProductionRunSupply is not null;
        }

        /// <summary>
        /// Sends a dialog request titled "Add Replenishment" with the browse text, a predicate and
        /// this view model as the input handler. The work happens in that handler, not in this
        /// method.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddReplenishment))]
        private async Task AddReplenishment()
        {
            var selectingMessage = Messages.ShowDialogRequestMessage("Add Replenishment", StringUtilities.Browse, () => CanSwapConsumable(), this);
            this.MessengerService.Send(selectingMessage);
        }

        /// <summary>
        /// Adding is allowed while the replenishment list exists and holds fewer than two entries,
        /// so at 0 or 1 it is enabled and at 2 it is not.
        /// </summary>
        private bool CanAddReplenishment()
        {
            return this.Replenishments is not null && this.Replenishments.Count < 2;
        }

        /// <summary>
        /// Sends the return dialog request for the selected replenishment. Conflicted entries
        /// cannot be returned.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanReturnReplenishment))]
        private async Task ReturnReplenishment()
        {
            // The same guard as CanReturnReplenishment, repeated in case the command is invoked
            // without checking CanExecute.
            if (this.SelectedReplenishment is null || this.SelectedReplenishment.IsConflicted)
            {
                Trace.WriteLine("The parameter is null.");

                return;
            }

            var selectingMessage = Messages.ShowDialogRequestMessage("Return replenishment", StringUtilities.Return, () => CanSwapConsumable(), this);
            this.MessengerService.Send(selectingMessage);
        }

        private bool CanReturnReplenishment()
        {
            return this.SelectedReplenishment is not null && this.SelectedReplenishment.IsConflicted == false;
        }

        /// <summary>
        /// Opens a dialog that adds or removes the selected consumable, with the text chosen from
        /// its stock state.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSwapConsumable))]
        private async Task SwapConsumable()
        {
            if (this.SelectedConsumable is null)
            {
                Trace.WriteLine("The parameter is null or empty.");

                return;
            }

            // A consumable without a stock time gets the Add text, and one with a stock time gets
            // the Remove text. The same text is used as the title and the input text.
            string text = this.SelectedConsumable.StockTime is null ? StringUtilities.Add : StringUtilities.Remove;

            var selectingMessage = Messages.ShowDialogRequestMessage(text, text, () => CanSwapConsumable(), this);
            this.MessengerService.Send(selectingMessage);
        }

        /// <summary>
        /// Swapping needs a selected consumable that has not been ordered. This predicate is also
        /// passed to the replenishment and consumable dialogs.
        /// </summary>
        private bool CanSwapConsumable()
        {
            return this.SelectedConsumable is not null && this.SelectedConsumable.HasOrdered is false;
        }

        [RelayCommand]
        private async Task Start()
        {
            return;
        }
    }
}

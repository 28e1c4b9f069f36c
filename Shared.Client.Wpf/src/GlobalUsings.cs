// IUIThreadHelper stands in both Shared.Interfaces and Shared.Ui.Interfaces; one WPF class implements both.
global using IUIThreadHelper = Shared.Interfaces.IUIThreadHelper;

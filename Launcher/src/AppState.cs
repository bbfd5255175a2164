/*
 * Keeps one lazily created AppState, made under a lock, whose MainModels view model is stored in a
 * static field and raises a change notification only when a different instance is assigned.
 */
using System.Runtime.CompilerServices;
using Valvoto.Launcher.Models;

internal sealed class AppState : ObservableBase
{
    private static AppState? _instance;
    private static ProgressViewModel? _mainModels;
    private AppState()
    {
        MainModels = new ProgressViewModel();
    }

    private static readonly object Lock = new();

    public static AppState GetInstance()
    {
        lock (Lock)
        {
            // Creation happens inside the lock, so concurrent first calls all get the same
            // instance.
            return _instance ??= new AppState();
        }
    }

    public ProgressViewModel MainModels
    {
        set
        {
            if (_mainModels != value)
            {
                _mainModels = value;
                OnPropertyChanged(nameof(MainModels));
            }
        }
        get => _mainModels!;
    }
}

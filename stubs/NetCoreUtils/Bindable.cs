/*
 * Stand-in for the outside NetCoreUtils library, which is not served: a value wrapper that views
 * bind to through Unboxed, and a base class that raises property changes by name. Both implement
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace NetCoreUtils.Bindable;

public class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public class Bindable<T> : ObservableObject
{
    private T unboxed;

    public Bindable(T value)
    {
        unboxed = value;
    }

    /// <summary>
    /// Raised after Unboxed is set.
    /// </summary>
    public event Action? OnPropertyChanged;

    public T Unboxed
    {
        get => unboxed;
        set
        {
            unboxed = value;
            NotifyPropertyChanged(nameof(Unboxed));
            OnPropertyChanged?.Invoke();
        }
    }
}

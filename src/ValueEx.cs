/*
 * Holds one value for binding and reports changes through PropertyChanged; RaiseIfSet does both
 * the store and the notification.
 */
using System.ComponentModel;

/// <summary>
/// バインディング用の値の入れ物。Value が変わると PropertyChanged を通知する。
/// </summary>
public class ValueEx<T> : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private T mValue;

    public T Value
    {
        get { return mValue; }
        set { PropertyChanged.RaiseIfSet(() => Value, ref mValue, value); }
    }
}

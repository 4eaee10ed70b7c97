/*
 * Raises PropertyChanged from a lambda such as () => this.Name, taking the property name from the
 * member access and the sender from the constant object. Any other lambda shape throws
 * ArgumentException, and a null handler does nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

public static class PropertyChangedEventHandlerExtensions
{
    public static void Raise<TResult>(this PropertyChangedEventHandler _this, Expression<System.Func<TResult>> propertyName)
    {
        if (_this == null)
            return;
        var memberExpression = propertyName.Body as MemberExpression;
        if (memberExpression == null)
            throw new System.ArgumentException();
        var constantExpression = memberExpression.Expression as ConstantExpression;
        if (constantExpression == null)
            throw new System.ArgumentException();
        var sender = constantExpression.Value;

        _this(sender, new PropertyChangedEventArgs(memberExpression.Member.Name));
    }

    /// <summary>
    /// Stores value and raises the event only when the default equality comparer sees a change,
    /// then returns whether it changed. A null handler is fine because Raise returns early.
    /// </summary>
    public static bool RaiseIfSet<TResult>(this PropertyChangedEventHandler _this, Expression<System.Func<TResult>> propertyName, ref TResult source, TResult value)
    {
        if (EqualityComparer<TResult>.Default.Equals(source, value))
            return (false);
        source = value;
        _this.Raise(propertyName);
        return true;
    }
}

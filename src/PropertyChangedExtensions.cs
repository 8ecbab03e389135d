using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// Raises PropertyChanged by name, or by an expression that reads the property, such as
    /// () => Scale.
    /// </summary>
    internal static class PropertyChangedExtensions
    {
        public static void RaiseEvent(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            // The owners start the event with an empty handler, so it is never null.
            handler(sender, new PropertyChangedEventArgs(propertyName));
        }

        public static void RaiseEvent<T>(this PropertyChangedEventHandler handler, object sender, Expression<Func<T>> property)
        {
            handler.RaiseEvent(sender, ((MemberExpression)property.Body).Member.Name);
        }
    }
}

/*
 * Base class that raises PropertyChanged for its subclasses, taking the property either as a
 * string or as a lambda expression.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DanteLib
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Takes the name from a lambda such as () =&gt; Name. A body that is not a member access
        /// makes memberExpression null and throws.
        /// </summary>
        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            var propertyName = memberExpression.Member.Name;

            this.NotifyPropertyChanged(propertyName);
        }
    }
}

// Stand-in for MvvmLight's GalaSoft.MvvmLight, which no package registry serves:
// only the members that ELVABEX C5 calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Base of the bindable objects: raises PropertyChanged.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for a property; "" tells that all properties changed.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression names.
        /// </summary>
        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }

    /// <summary>
    /// Base of the view models.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}

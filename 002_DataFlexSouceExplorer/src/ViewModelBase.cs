using System.Collections.Generic;
using System.ComponentModel;

namespace DataFlexSouceExplorer
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, so an unbound view model does
        /// nothing.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores a new value in its backing field and raises PropertyChanged for it; an equal
        /// value changes nothing and raises nothing.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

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

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Base class for the code-generation dialog models, giving them a PropertyChanged event that WPF
 * bindings can listen to.
 */
namespace DataFlexSouceExplorer.CodeGenerationModels
{
    public class CodeGen_Model : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The event is null while it has no subscribers, so raising is skipped in that case.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}

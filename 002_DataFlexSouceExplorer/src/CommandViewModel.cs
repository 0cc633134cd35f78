/*
 * Wraps an Action as a WPF ICommand that can always execute; the command parameter is ignored.
 */
namespace DataFlexSouceExplorer {
    using System;
    using System.Windows.Input;

    public class CommandViewModel : ICommand {
        private readonly Action _action;

        public CommandViewModel(Action action) {
            _action = action;
        }

        public void Execute(object o) {
            _action();
        }

        public bool CanExecute(object o) {
            return true;
        }

        /// <summary>
        /// Handlers are discarded, since CanExecute never changes its answer.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { }
            remove { }
        }
    }

}

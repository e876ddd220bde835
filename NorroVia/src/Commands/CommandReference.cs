/*
 * Acts as an ICommand whose Command dependency property can be set or bound, forwarding CanExecute
 * and Execute to whatever command it currently holds. Handlers subscribed to its CanExecuteChanged
 * are kept in one combined delegate. Whenever Command changes, that delegate is detached from the
 * old command's event and attached to the new one's.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace NorroVia.Commands
{
    /// <summary>
    /// Class cmd Reference
    /// </summary>
    public class CommandReference : Freezable, ICommand
    {
        /// <summary>
        /// CommandProperty
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandReference), new PropertyMetadata(new PropertyChangedCallback(OnCommandChanged)));

        /// <summary>
        /// Combined list of CanExecuteChanged handlers. It is only replaced through the
        /// compare-and-swap loops below, and OnCommandChanged hands whatever it holds at that
        /// moment to the wrapped command.
        /// </summary>
        private EventHandler _canExecuteChanged;

        /// <summary>
        /// Ctor
        /// </summary>
        public CommandReference()
        {
        }

        /// <summary>
        /// Command
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }

            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// CanExecute
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // With no Command set this reports false, so a control bound to this wrapper stays
            // disabled.
            return Command != null && Command.CanExecute(parameter);
        }

        /// <summary>
        /// Execute
        /// </summary>
        public void Execute(object parameter)
        {
            Command.Execute(parameter);
        }

        /// <summary>
        /// CanExecuteChanged
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Lock-free add: build a new delegate from the snapshot and publish it only if the
                // field still holds that snapshot. If another thread replaced it in between,
                // CompareExchange returns the newer value and the loop retries with it; delegates
                // are immutable, so each attempt works on its own copy.
                EventHandler expected;
                EventHandler canExecuteChanged = _canExecuteChanged;
                do
                {
                    expected = canExecuteChanged;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    canExecuteChanged = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _canExecuteChanged, updated, expected);
                }
                while (canExecuteChanged != expected);
            }

            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not in
                // the list leaves it unchanged, and removing the last one leaves null.
                EventHandler expected;
                EventHandler canExecuteChanged = _canExecuteChanged;
                do
                {
                    expected = canExecuteChanged;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    canExecuteChanged = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _canExecuteChanged, updated, expected);
                } while (canExecuteChanged != expected);
            }
        }

        /// <summary>
        /// OnCommandChanged
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Either the old or the new value may be null, when Command is first set or cleared.
            CommandReference commandReference = d as CommandReference;
            ICommand oldCommand = e.OldValue as ICommand;
            ICommand newCommand = e.NewValue as ICommand;

            if (oldCommand != null)
            {
                // Detaches the current combined handler list from the command being replaced so it
                // no longer raises this wrapper's handlers.
                oldCommand.CanExecuteChanged -= commandReference._canExecuteChanged;
            }
            if (newCommand != null)
            {
                // Subscribes the handler list as it stands now; handlers added to this wrapper
                // later are stored in the field but reach the command only at the next Command
                // change, and if the field is still null nothing is attached.
                newCommand.CanExecuteChanged += commandReference._canExecuteChanged;
            }
        }

        /// <summary>
        /// CreateInstanceCore
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            throw new NotImplementedException();
        }
    }
}

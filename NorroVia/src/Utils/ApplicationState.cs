/*
 * Holds one EState value for the application and raises PropertyChanged for "State" only when the
 * value actually changes. Bindings and listeners can then follow state transitions.
 */
using System;

using System.ComponentModel;


namespace NorroVia.Utils
{
    public class ApplicationState : INotifyPropertyChanged
    {
        public enum EState
        {
            START,
            GET_NUM,
            GET_ID,	
            IDLE,
            STOP
        }

        /// <summary>
        /// Starts as START, the enum's first member and so its default value.
        /// </summary>
        EState state;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }     

        #endregion

        public EState State
        {
            get { return state; }
            set
            {
                // Setting the current value again raises no event.
                if (value != state)
                {
                    state = value;
                    OnPropertyChanged("State");
                }
            }

        }

    }
}

/*
 * Lets each derived view-model raise PropertyChanged, so WPF bindings reread the property whose
 * name a setter passes.
 */
using System;
using System.ComponentModel;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Base of the view-models: raises PropertyChanged for the bindings.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from leaving null
            // between check and call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

/*
 * Tracks synoptic object view models by their string ids and relays each PropertyChanged they
 * raise as its own, so a view bound to this object sees changes of any tracked object. ListenTo
 * and StopListeningTo come in pairs, and Reset unsubscribes the given list before clearing all
 * ids.
 */
using System.Collections.Generic;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Gestisce la MultiEditIDView (lista dei synopticobject da editare)
    /// </summary>
    class MultiManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// Internal Manager of synopticobject list
        /// Similar to selectionmanager
        /// </summary>
        List<string> objList = new List<string>();


        internal void ListenTo(SynopticObjectViewModel vmToAdd)
        {
            // A second ListenTo for the same object adds its id twice and subscribes twice, so
            // each of its changes is relayed twice.
            objList.Add(vmToAdd.ObjectModel.GetStringId());
            vmToAdd.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vmToAdd_PropertyChanged);
        }

        private void vmToAdd_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
        }

        internal void StopListeningTo(SynopticObjectViewModel vmToRemove)
        {
            objList.Remove(vmToRemove.ObjectModel.GetStringId());
            // Unsubscribing with a new delegate works because delegates to the same method on the
            // same instance compare equal.
            vmToRemove.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(vmToAdd_PropertyChanged);
        }


        internal void Reset(List<SynopticObjectViewModel> ol)
        {
            foreach (var item in ol)
            {
                StopListeningTo(item);
            }
            objList.Clear();
        }
    }
}

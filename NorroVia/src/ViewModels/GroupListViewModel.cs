using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using NorroVia.Models;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// The list of the groups shown by GroupListView. It follows the shared group list until the
    /// view calls Cleanup.
    /// </summary>
    public class GroupListViewModel : ViewModelBase
    {
        public GroupListViewModel()
        {
            GroupDataSource.GroupList.CollectionChanged += GroupList_CollectionChanged;
        }

        public ObservableCollection<GroupViewModel> GroupList
        {
            get { return GroupDataSource.GroupList; }
        }

        public Visibility IsEmpty
        {
            get { return GroupDataSource.GroupList.Count == 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        void GroupList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsEmpty");
        }

        /// <summary>
        /// Detaches from the shared (static) group list.
        /// </summary>
        public void Cleanup()
        {
            GroupDataSource.GroupList.CollectionChanged -= GroupList_CollectionChanged;
        }
    }
}

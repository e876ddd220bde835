/*
 * Shows the SynopticObjects of a SynopticViewModel in a docked grid and keeps the grid's shared
 * default collection view sorted and grouped by one chosen criterion. When a non-null DataContext
 * arrives, the view subscribes to the view model's PropertyChanged, updates its command bindings,
 * sets a ControllerID/Line/ID sort and applies the grouping chosen by the application's
 * OrderFlagsMask option through UpdateSummaryGrid. Later flag changes on the view model go through
 * summaryPropertyChanged, which rebuilds the sort descriptions, group descriptions and the grid's
 * GroupStyle in the same way. Other handlers clear a details list box on row deselection, run the
 * delete command on the Delete key, open a single settings window and show the grid's context
 * menu.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using NorroVia;
using NorroVia.ViewModels;
using NorroVia.Views;
using System.Collections.Specialized;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Windows.Markup;

using System.Xaml;


namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DBDockedSummaryView.xaml
    /// </summary>
    public partial class DBDockedSummaryView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds the XAML tree, then waits for a DataContext before doing any view-model setup,
        /// because no view model is available when the constructor runs.
        /// </summary>
        public DBDockedSummaryView()
        {
            InitializeComponent();
            // All listener, sort and grouping setup is driven from this event, so it runs again
            // each time the DataContext is replaced.
            this.DataContextChanged+=new DependencyPropertyChangedEventHandler(DBDockedSummaryView_DataContextChanged);      
        }

        void DBDockedSummaryView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext set to null does nothing here: no unsubscription takes place, so Clear
            // must be called while the view model is still the DataContext.
            if (this.DataContext != null)
            {
                // The DataContext must be a SynopticViewModel; any other non-null object makes the
                // `as` casts in AttachListener and the next call yield null and throw
                // NullReferenceException.
                AttachListener();
                (this.DataContext as SynopticViewModel).CommandBindingsUpdate(this);

                // The initial sort goes to the view of the App's svm collection, not the
                // DataContext's; GetDefaultView returns one shared view per collection instance,
                // so this is the view the later handlers change only when the DataContext is that
                // same svm.
                ICollectionView dataView = CollectionViewSource.GetDefaultView((Application.Current as App).svm.SynopticObjects);
                // ControllerID is the primary key, with Line and ID as tie-breakers: rows
                // (C2,L1,ID5), (C1,L2,ID3) and (C1,L1,ID9) come out as C1/L1/9, C1/L2/3, C2/L1/5.
                // Nothing clears earlier descriptions before these three are added.
                dataView.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataView.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataView.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                string sorting;
                // Each case matches exactly one single-bit value, so the mask picks one grouping:
                // 0x0004 gives "GroupFlag" and UpdateSummaryGrid then groups by the Group
                // property. A mask with two bits set, such as 0x0006, matches no case.
                switch ((Application.Current as App).Options2.OrderFlagsMask)
            {
                case 0x0001 : sorting = "ControllerFlag";
                break;
                case 0x0002 : sorting = "LineFlag";
                break;
                case 0x0004 : sorting = "GroupFlag";
                break;
                case 0x0008 : sorting = "MatchedFlag";
                break;
                case 0x0010 : sorting = "IgnoreFlag";
                break;
                case 0x0020 : sorting = "BypOverrideFlag";
                break;
                case 0x0040 : sorting = "ClusterSizeFlag";
                break;
                case 0x0080 : sorting = "HFCorrFlag";
                break;
                case 0x0100 : sorting = "PresetFlag";
                break;
                case 0x0200 : sorting = "BandLimitFlag";
                break;
                case 0x0400 : sorting = "EVACErrorFlag";
                break;
                // Zero and every combined or unknown mask end up here; with a null name no branch
                // of UpdateSummaryGrid runs, so the three sort descriptions above stay as the only
                // ordering and no grouping is applied.
                default : sorting = null;
                break;
            }

                // Applies the same reset-then-group steps that summaryPropertyChanged applies for
                // later flag changes.
                UpdateSummaryGrid(sorting);
            }

        }
        /// <summary>
        /// Re-sorts and re-groups the current items of the shared view without changing its
        /// descriptions, and can be called from any thread.
        /// </summary>
        void SummaryRefresh()
        {
            if (!Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                // Invoke is synchronous, so a background caller blocks until the refresh finishes
                // on the UI thread; the re-entered call passes the access check and runs the body
                // once.
                Dispatcher.Invoke((Action)this.SummaryRefresh);
                return;
            }

            // Unlike the other handlers, this method tolerates a null or foreign DataContext and
            // then does nothing.
            SynopticViewModel svm = this.DataContext as SynopticViewModel;

            if (svm != null)
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView(svm.SynopticObjects);
                dataview.Refresh();
            }
        }
        /// <summary>
        /// Runs on whatever thread raises PropertyChanged. Only the SummaryUpdate path marshals to
        /// the UI thread; the flag branches touch SummaryDataGrid directly and need the UI thread,
        /// since WPF elements throw InvalidOperationException from other threads. Each flag branch
        /// first restores the base sort and removes grouping, then groups only when its flag equals
        /// 1, so any other value (0, for example) leaves the grid ungrouped.
        /// </summary>
        void summaryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SummaryUpdate only asks for a refresh; it leaves sort and group descriptions as they
            // are.
            if ((e.PropertyName == "SummaryUpdate"))
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                SummaryRefresh();
            }

            // Each property name below has its own branch; the names differ, so at most one branch
            // runs per notification.
            if (e.PropertyName == "ControllerFlag")
            {
                 ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
	
                    // Group descriptions and the grid's GroupStyle are cleared together so an
                    // earlier grouping's header style does not remain over an ungrouped or
                    // differently grouped view.
                    dataview.GroupDescriptions.Clear();
                    SummaryDataGrid.GroupStyle.Clear();

                    // Clearing before re-adding also drops the extra leading sort key that the
                    // ClusterSize, Preset, HFCorr, BandLimit and Cardioid branches insert.
                    dataview.SortDescriptions.Clear();
                    dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                    dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                    dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                    // Only the value 1 turns controller grouping on.
                    if ((this.DataContext as SynopticViewModel).ControllerFlag == 1)
                    {
                        GroupStyle groupStyle = new GroupStyle();
                        // FindResource throws ResourceReferenceKeyNotFoundException when the key
                        // cannot be found up the resource tree; a resource that is not a Style
                        // gives a null ContainerStyle.
                        groupStyle.ContainerStyle = FindResource("GroupHeaderStyleController") as Style;

                        SummaryDataGrid.GroupStyle.Add(groupStyle);
                        // Each distinct ControllerID becomes one group; since ControllerID is also
                        // the first sort key, the groups appear in ascending ControllerID order.
                        dataview.GroupDescriptions.Add(new PropertyGroupDescription("ControllerID"));
                       
                    }
                    // Forces the view to rebuild its groups from the new descriptions.
                    dataview.Refresh();
            }

            // Group is not among the sort keys, so groups appear in the order their first member
            // turns up in the ControllerID/Line/ID order.
            if (e.PropertyName == "GroupFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).GroupFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleGroup") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    // Groups by the item's Group property under the GroupHeaderStyleGroup header
                    // style.
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                }
                dataview.Refresh();
            }

            if (e.PropertyName == "LineFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();

                dataview.SortDescriptions.Clear();
                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).LineFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleLine") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    // All items with the same Line value fall in one group, even when they belong
                    // to different controllers.
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Line"));
                }
                dataview.Refresh();
            }

            // Groups by the items' Matched property when MatchedFlag is 1.
            if (e.PropertyName == "MatchedFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).MatchedFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleMatched") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Matched"));
                }
                dataview.Refresh();
            }

            // Groups by the items' Ignore property when IgnoreFlag is 1.
            if (e.PropertyName == "IgnoreFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).IgnoreFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleIgnore") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Ignore"));
                }
                dataview.Refresh();
            }

            // The flag is BypOverrideFlag, but grouping uses the items' OverrideStatus property.
            if (e.PropertyName == "BypOverrideFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).BypOverrideFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleBypOverride") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("OverrideStatus"));
                }
                dataview.Refresh();
            }

            // Grouping uses the property path ToneSelector.Error, so the value is read from each
            // item's ToneSelector object.
            if (e.PropertyName == "EVACErrorFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).EVACErrorFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleEVAC") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    // PropertyGroupDescription accepts a dotted path, reading Error from the
                    // object held in ToneSelector.
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("ToneSelector.Error"));
                }
                dataview.Refresh();
            }

            // This branch and the four after it share the GroupHeaderStyleDescriptor style and
            // group by Description, but each puts its own key ahead of the base sort.
            if (e.PropertyName == "ClusterSizeFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).ClusterSizeFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    // Inserted at index 0, ClusterSizeIndex becomes the primary key ahead of
                    // ControllerID, so Description groups appear in ascending ClusterSizeIndex
                    // order of their first member: an item with index 0 places its group before
                    // one with index 3.
                    dataview.SortDescriptions.Insert(0, new SortDescription("ClusterSizeIndex", ListSortDirection.Ascending));
                }
                dataview.Refresh();
            }
            // Same steps as ClusterSizeFlag, with Preset as the leading sort key.
            if (e.PropertyName == "PresetFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).PresetFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    // Preset leads the sort, so Description groups follow the Preset order of
                    // their first members.
                    dataview.SortDescriptions.Insert(0, new SortDescription("Preset", ListSortDirection.Ascending));
                }
                dataview.Refresh();
            }

            // Same steps as ClusterSizeFlag, with HfCorrectionIndex as the leading sort key.
            if (e.PropertyName == "HFCorrFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));
                
                if ((this.DataContext as SynopticViewModel).HFCorrFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("HfCorrectionIndex", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }
            // Groups by Description with Preset as the leading sort key, the same key the
            // PresetFlag branch uses.
            if (e.PropertyName == "BandLimitFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).BandLimitFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("Preset", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }
            // Groups by Description with Cardioid as the leading sort key when CardioidFlag is 1.
            if (e.PropertyName == "CardioidFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).CardioidFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    // Cardioid sorts ahead of ControllerID, Line and ID, so Description groups
                    // follow the Cardioid order of their first members.
                    dataview.SortDescriptions.Insert(0, new SortDescription("Cardioid", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }

        }
        private void Summary_MouseLeft(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// When a row loses selection, the ListBox inside its details area is left with no selected
        /// item, so no selection from an earlier visit carries over.
        /// </summary>
        private void Row_Unselected(object sender, RoutedEventArgs e)
        {
            // The handler must be attached to DataGridRow elements; any other sender throws
            // InvalidCastException.
            DataGridRow row = (DataGridRow)sender;
            // Returns null when the row has no realized details presenter, for example when its
            // details were never shown; the method then does nothing.
            DataGridDetailsPresenter presenter = FindVisualChild<DataGridDetailsPresenter>(row);
            if (presenter != null)
            {
                // FindName on a template only finds elements that have been instantiated for the
                // given templated parent.
                presenter.ApplyTemplate(); // Makes sure the Template applies
                DataTemplate dataTemplate = presenter.ContentTemplate;
                // The details template needs a ListBox named AlgoListBox: a missing name leaves
                // box null and the next line throws NullReferenceException, and an element of
                // another type makes the cast throw.
                ListBox box = (ListBox)dataTemplate.FindName("AlgoListBox", presenter);

                box.SelectedItem = null;

            }
        }
        /// <summary>
        /// Only casts the sender, so a sender that is not a DataGridRow throws
        /// InvalidCastException.
        /// </summary>
        private void Row_selected(object sender, RoutedEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
        }
        /// <summary>
        /// Marking the bubbling Selected event as handled stops it at the cell, so ancestor
        /// handlers not registered for handled events do not see it.
        /// </summary>
        private void DataGridCell_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Depth-first search that checks each child before going into that child's subtree, and
        /// returns the first match. With children A (a Border holding a ListBox) and B (a ListBox),
        /// a ListBox search returns the one inside A. The starting element itself is never tested;
        /// null means no descendant of the type exists.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
          where childItem : DependencyObject
      {
            // GetChildrenCount is read again on every pass, and an element with zero children ends
            // the loop at once.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }

                // Descending before moving to the next sibling is what gives earlier branches
                // priority over later siblings.
                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
      }
        /// <summary>
        /// Reads the object count from the view model; a DataContext that is not a
        /// SynopticViewModel makes svm null and the read throws.
        /// </summary>
        private void DataGridContentSave(object sender, RoutedEventArgs e)
        {
            SynopticViewModel svm = this.DataContext as SynopticViewModel;
            int count = svm.SynopticObjects.Count;
        }

        /// <summary>
        /// Removing before adding keeps at most one subscription of this handler on the view model:
        /// delegate equality compares target and method, so the new delegate instance removes an
        /// earlier one, and removing when none is attached does nothing.
        /// </summary>
        public void AttachListener()
        {
            (this.DataContext as SynopticViewModel).PropertyChanged -= new PropertyChangedEventHandler(summaryPropertyChanged);
            (this.DataContext as SynopticViewModel).PropertyChanged += new PropertyChangedEventHandler(summaryPropertyChanged);
        }
        /// <summary>
        /// Reads DataContext at call time, so it detaches only from the current view model and
        /// throws NullReferenceException if the DataContext is already null.
        /// </summary>
        public void Clear()
        {
            (this.DataContext as SynopticViewModel).PropertyChanged -= new PropertyChangedEventHandler(summaryPropertyChanged);
        }     
        /// <summary>
        /// Opens at most one settings window at a time; if one is already open, it returns without
        /// focusing or activating it.
        /// </summary>
        private void SummarySet(object sender, RoutedEventArgs e)
        {
            System.Windows.Window winset;
            foreach (Window win in (Application.Current as App).Windows)
            {
                // Exact type comparison: a subclass of SummarySettingsView would not count as
                // already open.
                if (win.GetType() == typeof(SummarySettingsView))
                {
                    return;

                }
            }
                // Owner ties the window to the main window, so it stays above it and closes with
                // it; Show returns at once, without blocking.
                winset = new SummarySettingsView();
                winset.Owner = (Application.Current as App).MainWindow;
                // The settings window shares this view model instance, so change notifications
                // raised on it reach this view's summaryPropertyChanged.
                winset.DataContext = DataContext;
                winset.Show();
        }
        /// <summary>
        /// Only the Delete key is handled; every other key is left to later handlers unchanged.
        /// </summary>
        private void KeyPressedManager(object sender, KeyEventArgs e)
        {

            //Delete key
            if (e.Key == Key.Delete)
            {
                {
                    // The view itself is passed as the command parameter to both CanExecute and
                    // Execute.
                    if ((this.DataContext as SynopticViewModel).DeleteSelectionCommand.CanExecute(this))
                    {
                        ((SynopticViewModel)this.DataContext).DeleteSelectionCommand.Execute(this);
                    }
                }
                // Marked handled even when CanExecute returned false, so Delete never reaches
                // later handlers of this routed event.
                e.Handled = true;

            }
        }
        private void DataGridRow_MouseDoubleClick(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Walks up the visual tree starting with the element itself, so an element that is already
        /// a T is returned unchanged. The walk stops with null at the root or when a parent is not
        /// a UIElement, since the `as` cast then yields null.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }


        /// <summary>
        /// Applies one grouping chosen by name, using the same steps as the matching branch of
        /// summaryPropertyChanged. A null or unknown name matches no branch and changes nothing.
        /// Each branch also keeps view_CollectionChanged attached exactly once to the shared view.
        /// </summary>
        private void UpdateSummaryGrid(string Property)
        {
            if (Property == "ControllerFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                // The logging handler is detached while descriptions are cleared, so the view
                // resets caused by clearing do not reach it; it is reattached before the new sort
                // keys are added and the view is refreshed, so those changes do reach it. Removing
                // first also prevents a second subscription when this runs again.
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).ControllerFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleController") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("ControllerID"));

                }
                dataview.Refresh();
            }

            if (Property == "GroupFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).GroupFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleGroup") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                }
                dataview.Refresh();
            }

            if (Property == "LineFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).LineFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleLine") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Line"));
                }
                dataview.Refresh();
            }

            if (Property == "MatchedFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).MatchedFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleMatched") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Matched"));
                }
                dataview.Refresh();
            }

            if (Property == "IgnoreFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).IgnoreFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleIgnore") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Ignore"));
                }
                dataview.Refresh();
            }

            if (Property == "BypOverrideFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).BypOverrideFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleBypOverride") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("OverrideStatus"));
                }
                dataview.Refresh();
            }

            if (Property == "EVACErrorFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);

                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).EVACErrorFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleEVAC") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("ToneSelector.Error"));
                }
                dataview.Refresh();
            }

            if (Property == "ClusterSizeFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).ClusterSizeFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();

                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;

                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    // Puts ClusterSizeIndex ahead of the base keys, as the ClusterSizeFlag branch
                    // of summaryPropertyChanged does.
                    dataview.SortDescriptions.Insert(0, new SortDescription("ClusterSizeIndex", ListSortDirection.Ascending));
                }
                dataview.Refresh();
            }
            if (Property == "PresetFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).PresetFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("Preset", ListSortDirection.Ascending));
                }
                dataview.Refresh();
            }

            if (Property == "HFCorrFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).HFCorrFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("HfCorrectionIndex", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }
            if (Property == "BandLimitFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).BandLimitFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("Preset", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }
            // Resets to the base sort and removes grouping; grouping is then added only when the
            // tested flag is 1.
            if (Property == "CardioidFlag")
            {
                ICollectionView dataview = CollectionViewSource.GetDefaultView((this.DataContext as SynopticViewModel).SynopticObjects);
                dataview.CollectionChanged -= view_CollectionChanged;
                dataview.GroupDescriptions.Clear();
                SummaryDataGrid.GroupStyle.Clear();
                dataview.SortDescriptions.Clear();
                dataview.CollectionChanged += view_CollectionChanged;

                dataview.SortDescriptions.Add(new SortDescription("ControllerID", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("Line", ListSortDirection.Ascending));
                dataview.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));

                if ((this.DataContext as SynopticViewModel).BandLimitFlag == 1)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    groupStyle.ContainerStyle = FindResource("GroupHeaderStyleDescriptor") as Style;
                    SummaryDataGrid.GroupStyle.Add(groupStyle);
                    dataview.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                    dataview.SortDescriptions.Insert(0, new SortDescription("Preset", ListSortDirection.Ascending));
                }
                dataview.Refresh();

            }
        }

        /// <summary>
        /// Only writes a trace line when the shared view changes; Debug.WriteLine is compiled only
        /// into DEBUG builds. GetDefaultView given a collection view returns that view itself.
        /// </summary>
        void view_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ICollectionView dvsync = CollectionViewSource.GetDefaultView(sender);
            Debug.WriteLine("SynopticObjectsChanged");
        }
        /// <summary>
        /// Opens the grid's context menu from a button, placed against the grid; a grid with no
        /// ContextMenu makes this throw NullReferenceException.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is set before IsOpen so the menu is positioned relative to the grid
            // when it opens.
            SummaryDataGrid.ContextMenu.PlacementTarget = SummaryDataGrid;
            SummaryDataGrid.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Marks the routed event handled so it stops bubbling here and does not reach ancestor
        /// handlers.
        /// </summary>
        private void ButtonPressed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void SummaryDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

    }
}

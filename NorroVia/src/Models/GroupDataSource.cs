/*
 * Keeps the application-wide registry of equalizer groups as static state: GroupModel objects in
 * one list and their GroupViewModel wrappers in an observable list that the UI binds to through
 * GroupList. GetGroup looks a group up by ID or creates it from an equalizer and gives it a
 * multicast address, and ResetGroup undoes this. It closes the group's window, drops both entries
 * and releases the address. Group colours come from brushList, which maps a group number to an
 * index into the Colors properties. That mapping can be changed, saved to an .rdc JSON file and
 * loaded back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Media;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System.Collections.ObjectModel;
using System.Reflection;
using NorroVia.Views;

namespace NorroVia.Models
{
    /// <summary>
    /// every platform core has one dsp2 ; therefore we set a include group to any platform
    /// </summary>
    public class GroupDataSource
    {
        /// <summary>
        /// Group numbers are reduced modulo this value before indexing brushList.
        /// </summary>
        private const int GROUP_MAX = 30;
        private static BrushConverter bc = new BrushConverter();
        private static PropertyInfo[] colors;
        public static object Sync = new object();

        /// <summary>
        /// all NorroVia platforms in the room
        /// </summary>
        private static List<GroupModel> groups = new List<GroupModel>();

        /// <summary>
        /// Kept in step with groups: each creation or removal touches both lists.
        /// </summary>
        private static ObservableCollection<GroupViewModel> groupsvm =
            new ObservableCollection<GroupViewModel>();


        //brush list mapping
        public static List<int> brushList = new List<int>();
        public static ObservableCollection<GroupViewModel> GroupList { get { return groupsvm; } }


        static GroupDataSource()
        {
            colors = typeof(Colors).GetProperties();
            InitGroupBrush();
        }

        /// <summary>
        /// Returns the existing view model when one has this GroupID. Otherwise it builds a group
        /// from eq and sets isEqCopied to true so the caller knows the equalizer was taken over. A
        /// null eq is an error only when a new group must be created.
        /// </summary>
        public static GroupViewModel GetGroup(int name, EqualizerModel eq, out bool isEqCopied)
        {
            isEqCopied = false;
            var ret = groupsvm.FirstOrDefault(x => { return x.GroupID == name; });
            if (ret == null)
            {
                if (eq == null) throw new Exception("equalizer null in getgroup");

                var g = new GroupModel(eq) { GroupID = name };
                ret = new GroupViewModel(g);
                groups.Add(g);
                groupsvm.Add(ret);
                // The address is allocated here and handed back in ResetGroup.
                ret.MulticastAddress = MulticastManager.GetAddress();
                isEqCopied = true;

            }


            return ret;
        }

        //finding brush: farther in Models
        ///from Group List ; produce a brush
        public static Brush GetGroupBrush(int group)
        {
            // Group numbers are one-based against resource keys: group 1 looks up "Brush0". A
            // missing key yields black.
            var groupname = "Brush" + (group - 1);

            if (Application.Current.Resources.Contains(groupname))
                return (Brush)Application.Current.FindResource(groupname);

            return Brushes.Black;
        }

        public static Brush GetVmGroupBrush(int group)
        {
            if (group == 0)
                return GetBrushNone();
            // For example, group 3 maps to brushList[3] = 139, and the Color property at index 139
            // supplies the name that BrushConverter turns into a brush.
            var ind = brushList[group % GROUP_MAX];
            
            return (Brush) bc.ConvertFromString(((PropertyInfo) colors.GetValue(ind)).Name);
        }
        internal static void Clear()
        {
            //should take care of destroying existing connections
            groups.Clear();
            groupsvm.Clear();
        }
        /// <summary>
        /// Closes the first GroupView window whose view model carries this ID, then removes the
        /// model and view model and releases that group's multicast address.
        /// </summary>
        internal static void ResetGroup(int groupToReset)
        {
            var toremove = groups.Find(gm => { return gm.GroupID == groupToReset; });
            foreach (var w in Application.Current.Windows)
            {

                if (w.GetType() == typeof(GroupView))
                {
                    var gm = (w as Window).DataContext as GroupViewModel; 
                    if (gm != null)
                    {

                        // ReSharper disable PossibleNullReferenceException
                        if (gm.GroupID == groupToReset)
                            // ReSharper restore PossibleNullReferenceException
                        {
                            ((Window) w).Close();
                            break;
                        }
                    }
                }
            }
            groups.Remove(toremove);
            var vmtoremove = groupsvm.FirstOrDefault(x => { return x.GroupID == groupToReset; });
            MulticastManager.ReleaseAddress(vmtoremove.MulticastAddress);
            groupsvm.Remove(vmtoremove);

        }

        internal static void NotifyChanged()
        {
            foreach (var vm in groupsvm)
                vm.Refresh();
        }

        private static void InitGroupBrush()
        {
            // Twenty indexes into the Colors property array, one for each group slot from 0
            // upward.
            int[] brushptr = new int[]{0,9,113,139,51,11,99,10,79,137,76,89,72,109,112,19,97,58,74,122};
            foreach (var i in brushptr)
                brushList.Add(i);

        }

        static Brush GetBrushNone()
        {
            string groupname = "Brush-1";

            if(Application.Current.Resources.Contains(groupname))
                return (Brush)Application.Current.FindResource(groupname);

            return Brushes.Black;
        }

        /// <summary>
        /// Marks the application state as changed so the new colour mapping is treated as unsaved.
        /// </summary>
        internal static void ChangeColor(int id,int groupBrushIndex)
        {
            brushList[id%GROUP_MAX] = groupBrushIndex;
            ((App)Application.Current).svm.Changed = true;
        }

        /// <summary>
        /// Rewrites the caller's filename to the .rdc extension, so the caller sees the path
        /// actually written.
        /// </summary>
        internal static void SaveColors(ref string filename)
        {
            filename = Path.ChangeExtension(filename, "rdc");
            using (var fs = File.Create(filename))
            {
                var json = new DataContractJsonSerializer(typeof(List<int>));
                json.WriteObject(fs, brushList);

            }
        }

        /// <summary>
        /// Returns false if the .rdc file is missing or cannot be read or parsed. brushList is
        /// replaced only after a successful read.
        /// </summary>
        internal static bool LoadColors(ref string filename)
        {
            filename = Path.ChangeExtension(filename, "rdc");
            if (File.Exists(filename))
            {
                try
                {
                    using (var fs = File.OpenRead(filename))
                    {
                        var json = new DataContractJsonSerializer(typeof(List<int>));
                        brushList = (List<int>)json.ReadObject(fs);
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        internal static int GetBrushIndex(int groupIndex)
        {
            return brushList[groupIndex % GROUP_MAX];
        }

		internal static void RefreshModeRelatedStuff()
		{
			foreach(var vm in groupsvm)
				vm.RefreshModeRelatedStuff();
		}
	}
}

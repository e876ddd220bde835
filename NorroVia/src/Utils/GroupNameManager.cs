using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using NorroVia.Models;
using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    /// <summary>
    /// The names of the groups, one per group id (0 is no group). A group is known by its short
    /// name, a letter (1 is "A"), until it is given a name. The names are saved with the workspace
    /// as a list of GroupNameModel (extension rdg).
    /// </summary>
    public static class GroupNameManager
    {
        private class GroupName : GroupNameViewModel
        {
            internal void FireName()
            {
                OnPropertyChanged("Name");
            }
        }

        private static List<GroupName> names = CreateNames();

        private static List<GroupName> CreateNames()
        {
            List<GroupName> list = new List<GroupName>();
            for (int group = 0; group <= ApplicationModel.TOT_GROUPS; group++)
                list.Add(new GroupName { Name = GroupToShortName(group) });
            return list;
        }

        public static string GetName(int group)
        {
            return names[group].Name;
        }

        public static string GroupToShortName(int group)
        {
            return ((char)('A' + group - 1)).ToString();
        }

        public static int ShortNameToGroup(char c)
        {
            return c - 'A' + 1;
        }

        public static GroupNameViewModel GetGroupName(int group)
        {
            return names[group];
        }

        /// <summary>
        /// Bindings to the group's name read it again (menus show the name with the member count).
        /// </summary>
        public static void FireName(int group)
        {
            names[group].FireName();
        }

        /// <summary>
        /// The group's view-model, if the group exists, reads its count and name again.
        /// </summary>
        public static void FireGroup(int group)
        {
            GroupViewModel gvm = GroupDataSource.GroupList.FirstOrDefault(x => x.GroupID == group);
            if (gvm != null)
                gvm.Refresh();
        }

        public static void Save(ref string path)
        {
            path = Path.ChangeExtension(path, "rdg");
            List<GroupNameModel> list = new List<GroupNameModel>();
            for (int group = 1; group < names.Count; group++)
                list.Add(new GroupNameModel(group) { Name = names[group].Name });
            using (FileStream fs = File.Create(path))
            {
                new DataContractJsonSerializer(typeof(List<GroupNameModel>)).WriteObject(fs, list);
            }
        }

        /// <summary>
        /// Every name returns to its short name, then takes the saved one; a workspace without the
        /// file keeps the short names.
        /// </summary>
        public static void Load(ref string path)
        {
            path = Path.ChangeExtension(path, "rdg");
            for (int group = 0; group < names.Count; group++)
                names[group].Name = GroupToShortName(group);
            if (!File.Exists(path))
                return;
            using (FileStream fs = File.OpenRead(path))
            {
                List<GroupNameModel> list = (List<GroupNameModel>)new DataContractJsonSerializer(typeof(List<GroupNameModel>)).ReadObject(fs);
                foreach (GroupNameModel m in list)
                    names[m.Group].Name = m.Name;
            }
        }
    }
}

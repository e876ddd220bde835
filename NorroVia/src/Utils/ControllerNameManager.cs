using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Json;

namespace NorroVia.Utils
{
    /// <summary>
    /// The names of the controllers, indexed by controller id, "Controller 1" to "Controller 20"
    /// until renamed (the 20 controllers AddObjectViewModel offers). Saved with the workspace as
    /// a JSON list of strings (extension rcn).
    /// </summary>
    public static class ControllerNameManager
    {
        private const int MAX_CONTROLLERS = 20;

        private static ObservableCollection<string> controllerName = CreateNames();

        private static ObservableCollection<string> CreateNames()
        {
            ObservableCollection<string> list = new ObservableCollection<string>();
            for (int i = 0; i < MAX_CONTROLLERS; i++)
                list.Add("Controller " + (i + 1));
            return list;
        }

        public static ObservableCollection<string> ControllerName
        {
            get { return controllerName; }
        }

        public static void Save(ref string path)
        {
            path = Path.ChangeExtension(path, "rcn");
            using (FileStream fs = File.Create(path))
            {
                new DataContractJsonSerializer(typeof(List<string>)).WriteObject(fs, new List<string>(controllerName));
            }
        }

        /// <summary>
        /// The names are copied into the existing list, so bound views stay live; a missing file
        /// keeps the current names.
        /// </summary>
        public static void Load(ref string path)
        {
            path = Path.ChangeExtension(path, "rcn");
            if (!File.Exists(path))
                return;
            using (FileStream fs = File.OpenRead(path))
            {
                List<string> list = (List<string>)new DataContractJsonSerializer(typeof(List<string>)).ReadObject(fs);
                for (int i = 0; i < list.Count && i < controllerName.Count; i++)
                    controllerName[i] = list[i];
            }
        }
    }
}

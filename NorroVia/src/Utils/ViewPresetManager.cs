/*
 * Holds the camera view presets in one static collection and saves or loads them as JSON with
 * DataContractJsonSerializer in .rdv files. Load refills the same collection rather than replacing
 * it, so anything bound to cameraList sees the new items.
 */
using NorroVia.Models;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Json;

namespace NorroVia.Utils
{
    public static class ViewPresetManager
    {
       
        internal static ObservableCollection<CameraPresetItemModel> cameraList = new ObservableCollection<CameraPresetItemModel>();

       

        /// <summary>
        /// The extension is forced to .rdv and the adjusted name is handed back through the ref
        /// parameter; File.Create overwrites any existing file.
        /// </summary>
        internal static void Save(ref string _filename)
        {
            _filename = System.IO.Path.ChangeExtension(_filename, ".rdv");
            using (FileStream fs = File.Create(_filename))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ObservableCollection<CameraPresetItemModel>));
                serializer.WriteObject(fs, cameraList);
            }
        }

        internal static void Load(ref string path)
        {
            // Path.ChangeExtension accepts the extension with or without the dot, so the path also
            // ends in .rdv here. A missing file leaves the current presets untouched.
            path = System.IO.Path.ChangeExtension(path, "rdv");
            if (File.Exists(path))
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ObservableCollection<CameraPresetItemModel>));
                    ObservableCollection<CameraPresetItemModel> list = (ObservableCollection<CameraPresetItemModel>)serializer.ReadObject(fs);
                    // Clearing only after ReadObject succeeds keeps the old presets if
                    // deserialization throws.
                    cameraList.Clear();
                    foreach (CameraPresetItemModel m in list)
                    {
                        cameraList.Add(m);
                    }
                    list.Clear();
                }
            }
        }

        internal static void New()
        {
            cameraList.Clear();
        }
    }
}

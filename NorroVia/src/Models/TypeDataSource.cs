/*
 * Builds a static registry of device model types by loading every DLL in the executable's folder,
 * except a fixed list of libraries and the program itself. From those it picks types whose
 * namespace has exactly two parts, the second being Models, and which expose a TypeBrand field.
 * Each hit becomes a TypeData holding brand, type ID, assembly file name, namespace prefix, model
 * name, optional VID/PID and the default view's size, and the list is then sorted by brand and
 * model name. Lookups by brand and type ID rebuild type names by convention
 * (Prefix.Models.NameModel, Prefix.Views.NameView and so on) and resolve them in the registered
 * assembly. A separate firmware version list is filled from a JSON file, from a supplied list or
 * from upgrade files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using NorroVia.Utils;

using NorroVia.ViewModels;
using Ionic.Zip;

namespace NorroVia.Models
{
    public class TypeDataSource
    {
        /// <summary>
        /// One "file.dll: version" entry per assembly whose types could be read; FindAssemblies
        /// appends to it on every call.
        /// </summary>
        static List<string> versionFound = new List<string>();
        public static List<string> VersionFound
        {
            get { return versionFound ;}
        }

        /// <summary>
        /// Distinct property view types of the registered models, compared by full name.
        /// </summary>
        static List<Type> multiViewTypes = new List<Type>();
        public static List<Type> MultiViewTypes
        {
            get { return multiViewTypes; }
        }

        /// <summary>
        /// Registry entry for one model type; ViewWidth and ViewHeight hold the size of its default
        /// view, or 0 when no view was found.
        /// </summary>
        public class TypeData
        {
            public byte BrandID { get; set; }
            public ushort TypeID { get; set; }
            public string ModelName { get; set; }
            public string AssemblyName { get; set; }
            public string Prefix { get; set; }
            public Type ThisType { get; set; }
            public uint PID { get; set; }
            public uint VID { get; set; }

            public TypeData(byte brand, ushort typeid, string assembly, string prefix, string model, Type _type = null, uint vid = 0, uint pid = 0, double w = 0, double h = 0)
            {
                this.BrandID = brand;
                this.TypeID = typeid;
                this.AssemblyName = assembly;
                this.ModelName = model;
                this.Prefix = prefix;
                this.ThisType = _type;
                this.VID = vid;
                this.PID = pid;
                this.ViewHeight = h;
                this.ViewWidth = w;
             }

            /// <summary>
            /// Builds an identity for a model of this type, with the model name as description and
            /// Revision set to 255.
            /// </summary>
            public IdentityModel ToIdentityModel()
            {
                IdentityModel idm = new IdentityModel();
                idm.Brand = this.BrandID;
                idm.Description = this.ModelName;
                idm.TypeID = this.TypeID;
                idm.Revision = 255;
                return idm;
            }
            public double ViewWidth { get; set; }
            public double ViewHeight { get; set; }
 
        }



        static List<TypeData> dataSource = new List<TypeData>();
        public static List<TypeData> DataSource
        {
            get { return dataSource; }
        }

        /// <summary>
        /// Stays null until FindAssemblies has processed at least one assembly; after that it holds
        /// SynopticObjectModel followed by every registered type.
        /// </summary>
        public static Type[] KnownTypes;

        /// <summary>
        /// Widest default view width seen during FindAssemblies; it is reset to 0 at the start of
        /// each scan.
        /// </summary>
        public static double UCMaxWidth { get; set; }

        public static void FindAssemblies()
        {

            (System.Windows.Application.Current as App).Log.Log("++find assemblies", KindStringPair.EKind.DEBUG);

            List<Type> knownTypes = new List<Type>();

            string startupAsm = Assembly.GetExecutingAssembly().Location;

            //set assembly folder
            string directoryName = System.IO.Path.GetDirectoryName(startupAsm);
            
            string targetDirectory = directoryName;
            // Only the top folder is searched, not its subfolders.
            string[] fileEntries = Directory.GetFiles(targetDirectory, "*.dll");

            // Each exclusion is removed by its full path, so only an entry with exactly that path
            // is dropped.
            List<string> fileEntries2 = fileEntries.ToList();
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "usb_lib_dotnet.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "wdapi1020.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "wdapi1021.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "wdapi_dotnet1020.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "wdapi_dotnet1021.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "WPFToolkit.Extended.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "USBClassLibrary.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "Xceed.Wpf.AvalonDock.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "DSP2.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "WinUsbNet.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "Ionic.Zip.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "PresentationFramework.dll");
            fileEntries2.Remove(targetDirectory + Path.DirectorySeparatorChar + "Xceed.Wpf.Toolkit.dll");
            // The program itself (NorroVia.dll on .NET) is not a plug-in.
            fileEntries2.Remove(startupAsm);

            UCMaxWidth = 0;

            foreach (string dllName in fileEntries2)
            {

                (System.Windows.Application.Current as App).Log.Log("trytoload " + dllName, KindStringPair.EKind.DEBUG);
                Assembly asm;

                // A file that won't load, or whose types can't be listed, is logged and skipped
                // and gets no version entry.
                try
                {
                    asm= Assembly.LoadFile(dllName );
                }
                catch (Exception ex)
                {
                    (System.Windows.Application.Current as App).Log.Log("exception loading " + ex.ToString(), KindStringPair.EKind.DEBUG);
                    continue;
                }

                Type[] types;
                try
                {
                    types = asm.GetTypes();

                }
                catch (Exception ex)
                {
                    (System.Windows.Application.Current as App).Log.Log("exception getting types " + ex.ToString(), KindStringPair.EKind.DEBUG);
                    continue;
                }
                // Version text from AssemblyFileVersionAttribute, or "unk version" when the
                // assembly has none.
                object[] attrs= asm.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                string version;
                if (attrs.Length == 0)
                    version = "unk version";
                else
                    version = ((AssemblyFileVersionAttribute)attrs[0]).Version;
                versionFound.Add(Path.GetFileName(dllName) + ": " + version);

                foreach (Type t in types)
                {
                    // A namespace qualifies only if it has exactly two parts and the second is
                    // Models, e.g. Brand.Models but not Brand.Models.Sub; the first part becomes
                    // Prefix.
                    if (t.Namespace == null)
                        continue;
                    string[] NamespaceSplit = t.Namespace.Split(new char[] { '.' });

                    if (NamespaceSplit.Length != 2)
                        continue;
                    if (NamespaceSplit[1] != "Models")
                        continue;

                    // Every qualifying type is created through its parameterless constructor
                    // before the TypeBrand check, and the descriptor fields are read from this
                    // instance.
                    object objDescriptor = Activator.CreateInstance(t);
                    FieldInfo fi = t.GetField("TypeBrand");
                    if (fi == null)
                        continue;

                    // The unboxing casts require TypeBrand to be a byte and TypeTypeID a ushort; a
                    // type that has TypeBrand must also declare TypeTypeID.
                    byte brand = (byte)fi.GetValue(objDescriptor);

                    fi = t.GetField("TypeTypeID");

                    ushort typeID = (ushort)fi.GetValue(objDescriptor);

                    string moduleName = t.Module.Name;
                    // Drops the last five characters, so a type named FooModel gives the model
                    // name Foo.
                    string modelName = t.Name.Substring(0, t.Name.Length - 5);

                    uint vid = 0;
                    uint pid = 0;
                    // TypePID is read only when TypeVID exists, and both must be uint; otherwise
                    // both stay 0.
                    fi = t.GetField("TypeVID");
                    if (fi != null)
                    {
                        vid = (uint)fi.GetValue(objDescriptor);
                        fi = t.GetField("TypePID");
                        pid = (uint)fi.GetValue(objDescriptor);
                    }

                    double width = 0, height = 0;

                    // For synoptic models, Identity is filled in first so that ViewType can be
                    // looked up by brand and type. This type's own TypeData is added only further
                    // down. The base lookup therefore succeeds only if an entry with the same
                    // brand and type ID is already registered or the model overrides ViewType.
                    // Otherwise the view is found by the name Prefix.Views.NameView in the same
                    // assembly.
                    SynopticObjectModel mdl = objDescriptor as SynopticObjectModel;
                    if (mdl != null)
                    {
                        mdl.Identity.Brand = brand;
                        mdl.Identity.TypeID = typeID;

                        if (mdl.ViewType != null)
                        {
                            // The view is created only to read its Width and Height.
                            UserControl view = (UserControl)Activator.CreateInstance(mdl.ViewType);
                            height = view.Height;
                            width = view.Width;
                            TypeDataSource.UCMaxWidth = Math.Max(TypeDataSource.UCMaxWidth, view.Width);
                        }
                        else
                        {
                            string fullviewname = NamespaceSplit[0] + ".Views." + modelName + "View";
                            Type viewType = asm.GetType(fullviewname);
                            if (viewType != null)
                            {
                                UserControl view = (UserControl)Activator.CreateInstance(viewType);
                                height = view.Height;
                                width = view.Width;
                                TypeDataSource.UCMaxWidth = Math.Max(TypeDataSource.UCMaxWidth, view.Width);
                            }
                        }
                    }
                    // Types that aren't SynopticObjectModel are registered too, with a view size
                    // of 0 by 0.
                    dataSource.Add(new TypeData(brand, typeID, moduleName, NamespaceSplit[0], modelName, t, vid, pid, width, height));
                    knownTypes.Add(t);
                }

                // Runs after each assembly over every entry registered so far; duplicates are
                // skipped by full name, so the repeats only cost time.
                fillMultiViewElements();

                // Rebuilt after each assembly with SynopticObjectModel in slot 0, so three types
                // found so far give an array of four.
                KnownTypes = new Type[knownTypes.Count + 1];
                KnownTypes[0] = typeof(SynopticObjectModel);
                for (int i = 1; i < KnownTypes.Length; i++)
                    KnownTypes[i] = knownTypes[i - 1];
            }
            // Sorting happens once, after all files, so GetSpecificModelType returns the first
            // match in brand and model-name order.
            dataSource.Sort(TypeComparer);
            (System.Windows.Application.Current as App).Log.Log("--find assemblies", KindStringPair.EKind.DEBUG);

        }
        /// <summary>
        /// Any exception ends the pass silently and skips the entries after it until the next call.
        /// That includes the cast failure for a registered type that isn't a SynopticObjectModel.
        /// </summary>
        private static void fillMultiViewElements()
        {
            try
            {
                if (dataSource.Count == 0)
                    return;
                foreach (TypeData data in dataSource)
                {
                    addElementToMultiViewElements(data);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Creates a throwaway instance and sets its identity so that the lookup-based
        /// PropertyViewType can resolve. It then adds both the property view type and
        /// BasePropertyViewType.
        /// </summary>
        private static void addElementToMultiViewElements(TypeData data)
        {
            SynopticObjectModel element = (SynopticObjectModel)Activator.CreateInstance(data.ThisType);
            element.Identity.Brand = data.BrandID;
            element.Identity.TypeID = data.TypeID;
            Type propertyType = element.PropertyViewType;
            Type basePropertyType = element.BasePropertyViewType;
            addSpecificTypeToMultiViewTypes(propertyType);
            addSpecificTypeToMultiViewTypes(basePropertyType);
        }
        private static void addSpecificTypeToMultiViewTypes(Type elementType)
        {
            if(elementType == null)
                return;
            if (alreadyPresent(elementType))
                return;
            multiViewTypes.Add(elementType);
        }
        /// <summary>
        /// True when a type with the same FullName is already listed.
        /// </summary>
        private static bool alreadyPresent(Type elementType)
        {
            return (multiViewTypes.Where(element => element.FullName == elementType.FullName).Count() == 0) ? false : true;
        }
        /// <summary>
        /// Orders by brand ascending, then by model name using the current culture's string
        /// comparison.
        /// </summary>
        private static int TypeComparer(TypeData t1, TypeData t2)
        {

            if (t1.BrandID > t2.BrandID)
                return 1;
            if (t1.BrandID < t2.BrandID)
                return -1;

            return t1.ModelName.CompareTo(t2.ModelName);
        }

        public static string GetAssemblyName(byte brand, ushort typeID)
        {
            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.AssemblyName;
            return null;
        }

        /// <summary>
        /// When the brand/type pair is registered, these name builders return Prefix plus a fixed
        /// namespace and suffix; for example, prefix Dev and model Amp give Dev.Views.AmpMultiView.
        /// For unregistered pairs the model, view-model and property-view names are "", while the
        /// detail and plain view names are null.
        /// </summary>
        public static string GetModelName(byte brand, ushort typeID)
        {
            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.Prefix + ".Models." + td.ModelName + "Model";
            return "";
        }
        public static string GetViewModelName(byte brand, ushort typeID)
        {
            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.Prefix + ".ViewModels." + td.ModelName + "ViewModel";
            return "";
        }
        public static string GetPropertyViewName(byte brand, ushort typeID)
        {

            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.Prefix + ".Views." + td.ModelName + "MultiView";
            return "";
        }

        /// <summary>
        /// First entry that matches both type ID and brand, or null.
        /// </summary>
        public static TypeData GetSpecificModelType(byte brand, ushort typeID)
        {
            
            return DataSource.Find(bk => (bk.TypeID == typeID) && (bk.BrandID == brand));
        }
        public static string GetDetailViewName(byte brand, ushort typeID)
        {
            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.Prefix + ".Views." + td.ModelName + "DetailView";
            return null;
        }

        public static string GetViewName(byte brand, ushort typeID)
        {

            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
                return td.Prefix + ".Views." + td.ModelName + "View";
            return null;
        }

        /// <summary>
        /// Leaves w and h unchanged when the pair isn't registered.
        /// </summary>
        public static void GetViewSize(byte brand, ushort typeID, ref double w, ref double h)
        {
            TypeData td = GetSpecificModelType(brand, typeID);
            if (td != null)
            {
                w = td.ViewWidth;
                h = td.ViewHeight;
            }
        }

        /// <summary>
        /// Brand 0 gets one fixed name; every other value, not only 1, gets the other.
        /// </summary>
        public static string GetBrandName(byte id)
        {
            if (id == 0)
                return "Northwind Audio";
            else
                return "Southbay Sound";
        }
        static List<FirmwareVersionModel> fwVersionList = new List<FirmwareVersionModel>();
        public static List<FirmwareVersionModel> FwVersionList
        {
            get { return fwVersionList; }
        }
        /// <summary>
        /// Replaces the list object itself, so a reference taken from FwVersionList earlier keeps
        /// the old contents. SetFwDb instead refills the same list in place.
        /// </summary>
        public static void LoadFwDbFromFile(string filename)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<FirmwareVersionModel>));
            // create a stream from the filepath
            using (FileStream stream = System.IO.File.OpenRead(filename))
            {
                // deserialize json file
                fwVersionList = (List<FirmwareVersionModel>)serializer.ReadObject(stream);
                stream.Close();
            }
        }
        public static void SetFwDb(List<FirmwareVersionModel> fwList)
        {
            fwVersionList.Clear();
            foreach (FirmwareVersionModel fw in fwList)
            {
                fwVersionList.Add(fw);
            }
        }

        /// <summary>
        /// Appends one entry per .rdu file found in the FirmwareUpgrade folder next to the
        /// executable or in its subfolders. Nothing is cleared first, so a second call adds
        /// duplicates. Brand, ID and revision come from the opened file, and the file name without
        /// extension plus an empty string complete the entry.
        /// </summary>
        public static void LoadFwDb()
        {
            string startupAsm = Assembly.GetExecutingAssembly().Location;
            string path =
                System.IO.Path.GetDirectoryName(startupAsm)
                + System.IO.Path.DirectorySeparatorChar + "FirmwareUpgrade";

            if(Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path, "*.rdu", System.IO.SearchOption.AllDirectories);
                foreach(string filename in files)
                {
                    using (FileStream stream = new FileStream(filename,FileMode.Open, FileAccess.Read))
                    {
                        FirmwareUpgradeFile fwu = new FirmwareUpgradeFile();
                        fwu.Open(stream);
                        fwVersionList.Add(new FirmwareVersionModel(fwu.Brand, fwu.Id, fwu.Rev , Path.GetFileNameWithoutExtension(filename) , ""));
                        fwu.Close();
                    }
                }
            }
            
            

        }

        /// <summary>
        /// Loads the assembly by full path from the executable's folder; the name is the module
        /// file name stored by FindAssemblies.
        /// </summary>
        public static Assembly GetAssembly(string assemblyName)
        {
            if (assemblyName == null)
                return null;
            string startupAsm = Assembly.GetExecutingAssembly().Location;
            string path = System.IO.Path.GetDirectoryName(startupAsm);
            string asmPath = path + System.IO.Path.DirectorySeparatorChar + assemblyName;
            return Assembly.LoadFile(asmPath);
        }

        /// <summary>
        /// All four resolvers follow one pattern. They return null when the pair isn't registered;
        /// otherwise they look up the conventional type name in the registered assembly, which also
        /// gives null when the assembly has no such type.
        /// </summary>
        internal static Type GetDefaultViewModelType(byte BrandID, ushort TypeID)
        {
            string assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            if (assemblyName != null)
            {
                Assembly asm = TypeDataSource.GetAssembly(assemblyName);
                string fullName = TypeDataSource.GetViewModelName(BrandID, TypeID);
                return asm.GetType(fullName);
            }
            return null;
        }
        internal static Type GetDefaultViewType(byte BrandID, ushort TypeID)
        {

            string assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            if (assemblyName != null)
            {
                Assembly asm = TypeDataSource.GetAssembly(assemblyName);
                string fullName = TypeDataSource.GetViewName(BrandID, TypeID);
                return asm.GetType(fullName);
            }
            return null;
        }

        internal static Type GetDefaultDetailViewType(byte BrandID, ushort TypeID)
        {

            string assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            if (assemblyName != null)
            {
                Assembly asm = TypeDataSource.GetAssembly(assemblyName);
                string fullName = TypeDataSource.GetDetailViewName(BrandID, TypeID);
                return asm.GetType(fullName);
            }
            return null;
        }

        /// <summary>
        /// Resolves the ...MultiView type, the kind FindAssemblies collects into MultiViewTypes
        /// through PropertyViewType.
        /// </summary>
        internal static Type GetDefaultPropertyViewType(byte BrandID, ushort TypeID)
        {

            string assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            if (assemblyName != null)
            {
                Assembly asm = TypeDataSource.GetAssembly(assemblyName);
                string fullName = TypeDataSource.GetPropertyViewName(BrandID, TypeID);
                return asm.GetType(fullName);
            }
            return null;
        }
 
    }
}

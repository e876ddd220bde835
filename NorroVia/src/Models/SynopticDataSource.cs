/*
 * Keeps the workspace of synoptic objects in static collections and moves it to and from disk.
 * Save writes the live collection as JSON. For a .rdw path it bundles that JSON into a zip archive
 * with files produced by other managers; otherwise it writes one plain file. Load reads that data
 * into synopticCopy, repairs equalizers and converts or checks hierarchy ids. Objects are created
 * on the UI dispatcher, either into the live synoptic or into the list of objects registered
 * during discovery. Other methods link neighbouring objects, decide whether logic ids and match
 * states allow going online, auto-ignore conflicting objects and close related windows.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using NorroVia.Utils;


namespace NorroVia.Models
{
    /// <summary>
    /// Everything here is static, so every caller in the process shares the same collections and
    /// flags.
    /// </summary>
    public class SynopticDataSource
    {
        /// <summary>
        /// Mirrors the parameter list of UICreateObject so that CreateObject can hand that method
        /// to Dispatcher.Invoke when it is called off the UI thread.
        /// </summary>
        private delegate SynopticObjectModel CreateObjectDelegate(IdentityModel identity, byte synopticID, byte subnetID, double _x, double _y, SynopticObjectModel _mdl, byte controllerid, ushort logicid = 0xffFF, bool fromRegistration=false, bool autopos=true);

        /// <summary>
        /// Receives the objects read by Load and rebuilt by CreateWorkspaceFromLogFile. It is kept
        /// apart from the live synoptic collection, and neither method adds these objects to
        /// synoptic. CopyClear empties it.
        /// </summary>
        public static List<SynopticObjectModel> synopticCopy = new List<SynopticObjectModel>();

        /// <summary>
        /// Filled only by UICreateObject when fromRegistration is true, under a lock on this list.
        /// PrepareToOnline empties it, and GetIdLogicStatus and IsStartupFinished read it.
        /// </summary>
        private static List<SynopticObjectModel> registeredObjects = new List<SynopticObjectModel>();//oggetti registrati dopo la scoperta del sistema
        /// <summary>
        /// The live workspace. Save serializes it, UICreateObject adds to it under a lock, and most
        /// queries below read it.
        /// </summary>
        private  static ObservableCollection<SynopticObjectModel> synoptic = new ObservableCollection<SynopticObjectModel>();


        /// <summary>
        /// Result of GetIdLogicStatus and GetIdLogicStatusSynoptic. DOUBLE means some LogicID is
        /// held by more than one object, NOT_SAVED means an object still has LogicID 0xFFFF, and OK
        /// means neither.
        /// </summary>
        public enum EIdLogicStatus { DOUBLE,NOT_SAVED,OK};


        /**
         * lista degli oggetti registrati
         */
        public static List<SynopticObjectModel> RegisteredObjects
        {
            // Returns the list instance itself, so changes made through this property are seen by
            // every other method.
            get { return SynopticDataSource.registeredObjects; }
        }



      
        /**
         * lista totale di oggetti nel sistema
         */
        public static ObservableCollection<SynopticObjectModel> ObjList
        {
            // Returns the observable collection itself, so clearing or adding through it changes
            // the displayed workspace.
            get { return SynopticDataSource.synoptic; }
        }

       

        #region File saving and Loading
        public const int NUM_LINES = 8;
        /// <summary>
        /// The extension decides the format: ".rdw" produces a zip archive with one entry per
        /// section, and any other path gets a plain JSON file.
        /// </summary>
        public static void Save(string _filePath)
        {
            // Stamps the static model version before writing, so the serialized objects carry the
            // current version.
            SynopticObjectModel.Version=SynopticObjectModel.CURRENT_MODEL_VERSION;

            // Scratch folder under the documents path; every archive entry is first written here
            // as a file.
            string temp = App.GetMyDocPath() + Path.DirectorySeparatorChar + "temp" ;
            if (!Directory.Exists(temp)) Directory.CreateDirectory(temp);

            // The comparison is case-sensitive, so a path ending in ".RDW" takes the plain-file
            // branch.
            if (Path.GetExtension(_filePath) == ".rdw")
            {
              
                string workspace;

                using (ZipFile zip = new ZipFile())
                {
                   

                    //rds
                    workspace = temp + Path.DirectorySeparatorChar + "workspace.rds";
                    // The object list always goes in first, under the fixed name workspace.rds,
                    // which Load looks for before trying other names.
                    using (FileStream stream = File.Create(workspace))
                    {
                        DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(List<SynopticObjectModel>), TypeDataSource.KnownTypes);
                        s.WriteObject(stream, synoptic);
                    }
                    // The archive is saved before the temporary file is deleted because DotNetZip
                    // reads an added file's content when the archive is written. Deleting it first
                    // would leave the entry without data.
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                    //gn
                    GroupNameManager.Save(ref workspace);
                    // workspace now holds whatever path GroupNameManager.Save left in it. That
                    // file is added under its bare name, the archive is rewritten, then the file
                    // is removed. The same three steps repeat for each section below.
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);


                    //algo
                    AlgorithmDataSource.Save(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                    //colori
                    GroupDataSource.SaveColors(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                    //cn
                    ControllerNameManager.Save(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);


                    //netinterface
                    NetInterfaceManager.Save(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);


                    //macname
                    ((App)App.Current).svm.DiscoveryVM.MacNameSave(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                    //vpreset
                    ViewPresetManager.Save(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                    //models
                    ((App)App.Current).svm.ModelSave(ref workspace);
                    zip.AddFile(workspace).FileName = System.IO.Path.GetFileName(workspace);
                    zip.Save(_filePath);
                    File.Delete(workspace);

                
                }

            }
            else
            {
                // In the plain-file branch only the object list is written here. The sibling
                // managers receive _filePath by reference and decide their own file names from it.
                using (FileStream stream = File.Create(_filePath))
                {
                    DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(List<SynopticObjectModel>), TypeDataSource.KnownTypes);
                    s.WriteObject(stream, synoptic);
                }
                GroupNameManager.Save(ref _filePath);
                AlgorithmDataSource.Save(ref _filePath);
                GroupDataSource.SaveColors(ref _filePath);
                ControllerNameManager.Save(ref _filePath);
                NetInterfaceManager.Save(ref _filePath);
            }
        }

        /// <summary>
        /// changed is only ever set to true here, never reset. The caller sees true when an
        /// equalizer had to be reverted or produced a warning message.
        /// </summary>
        public static void Load(string _filePath, ref bool changed)
        {
            App ap = ((App)App.Current);

            ap.Log.Log("loading: " + _filePath, KindStringPair.EKind.INFO);
            // The model version is reset to 0 before reading, the counterpart of Save setting it
            // to the current version before writing.
            SynopticObjectModel.Version = 0;


            string filename = Path.GetFileName(_filePath);
            string extension = Path.GetExtension(_filePath);

            string temp = App.GetMyDocPath() + Path.DirectorySeparatorChar + "temp";

            // The extension check is case-sensitive, like Save's. Anything not ending in ".rdw"
            // goes to the older plain-file branch.
            if (extension == ".rdw")
            {
                using (ZipFile zip = ZipFile.Read(_filePath))
                {
                    string exdir = temp;
                    // The full temp path gets a trailing separator so the prefix test below cannot
                    // match a sibling folder. For example, "...\temp2\x" does not start with
                    // "...\temp\".
                    string exdirFull = Path.GetFullPath(exdir);
                    if (!exdirFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        exdirFull += Path.DirectorySeparatorChar;
                    foreach (ZipEntry e in zip)
                    {
                        // Each entry's destination is resolved to a full path first. An entry
                        // whose name climbs out of the temp folder, such as one beginning with
                        // "..\", fails the prefix test and is not extracted.
                        string target = Path.GetFullPath(Path.Combine(exdir, e.FileName));
                        if (!target.StartsWith(exdirFull, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Existing files from an earlier load are overwritten without asking.
                        e.Extract(exdir, ExtractExistingFileAction.OverwriteSilently);
                    }

                }

                //rds
                try
                {
                    // The fixed name from Save is tried first. Failing that, the archive's own
                    // name is used with an .rds extension; for example "plant.rdw" leads to
                    // temp\plant.rds.
                    _filePath = temp + Path.DirectorySeparatorChar + "workspace.rds";
                    if (!File.Exists(_filePath))
                    {
                        _filePath = temp + Path.DirectorySeparatorChar + filename;
                        _filePath = Path.ChangeExtension(_filePath, "rds");
                    }

                    using (FileStream stream = File.OpenRead(_filePath))
                    {
                        DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(List<SynopticObjectModel>), TypeDataSource.KnownTypes);
                        // Objects land in synopticCopy, not in the live synoptic collection, and
                        // replace whatever that list held.
                        synopticCopy = (List<SynopticObjectModel>)s.ReadObject(stream);
                    }
                    // Each extracted file is removed after it is read. The following loaders
                    // receive _filePath by reference and leave in it the path of the file they
                    // handled, which is then deleted.
                    File.Delete(_filePath);

                }
                catch (Exception ex)
                {
                    // A failing section is reported to the user and loading continues with the
                    // next one, so a partly damaged archive still loads the other sections.
                    MessageBox.Show(ex.Message);
                }

                //gn
                try
                {
                    GroupNameManager.Load(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //algo
                try
                {
                    AlgorithmDataSource.Load(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //colori
                try
                {
                    GroupDataSource.LoadColors(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //nomi controller
                try
                {
                    ControllerNameManager.Load(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //netinterface
                try
                {
                    // Unlike the other sections, a failure to read the network-interface file is
                    // ignored without any message.
                    NetInterfaceManager.Load(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception)
                {
                }


                //mac name
                try
                {
                    ap.svm.DiscoveryVM.MacNameLoad(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }


                //migliori viste
                try
                {
                    ViewPresetManager.Load(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //modelli
                try
                {
                    ap.svm.ModelLoad(ref _filePath);
                    File.Delete(_filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
            else //old compatibility
            {
                // Legacy format: the object list lives in a sibling .rds file next to the given
                // path.
                _filePath = Path.ChangeExtension(_filePath, "rds");

                // This read is not wrapped in try, so a missing or unreadable .rds file ends Load
                // with an exception before any other section is read.
                using (FileStream stream = File.OpenRead(_filePath))
                {
                    DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(List<SynopticObjectModel>), TypeDataSource.KnownTypes);
                    synopticCopy = (List<SynopticObjectModel>)s.ReadObject(stream);
                }
                try
                {
                    GroupNameManager.Load(ref _filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                try
                {
                    AlgorithmDataSource.Load(ref _filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }


                try
                {
                    GroupDataSource.LoadColors(ref _filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                //nomi controller
                try
                {
                    ControllerNameManager.Load(ref _filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //netinterface
                try
                {
                    // As in the archive branch, a network-interface failure is swallowed silently.
                    NetInterfaceManager.Load(ref _filePath);
                }
                catch (Exception)
                {
                }

            }
            //sanity check
            foreach (SynopticObjectModel mdl in synopticCopy)
            {

                // Runs for both formats over every loaded object. Validate may fill msg even when
                // it succeeds, which is why a non-empty msg is handled separately.
                string msg = "";
                // Filter positions are checked before validation, so Validate sees the adjusted
                // positions.
                mdl.Equalizer.CheckFilterPosition();
                if (!mdl.Equalizer.Validate(ref msg))
                {
                    // An equalizer that fails validation is replaced by a new EqualizerModel(8,
                    // 8). The log calls this reverting to flat, and the change is reported back to
                    // the caller.
                    mdl.Equalizer = new EqualizerModel(8, 8);
                    string log = "Object " + mdl.GetByProjectCoordinate() + ": error reading equalizer from device, reverting to flat";
                    ((App)App.Current).Log.Log(log, KindStringPair.EKind.DEBUG);
                   
                    changed=true;
                }
                else if (msg.Length > 0)
                {
                    // A valid equalizer with a message is kept as is; only a warning is logged,
                    // and the workspace is marked changed.
                    string log = "Object " + mdl.GetByProjectCoordinate() + ":" + msg;
                    ((App)App.Current).Log.Log(log, KindStringPair.EKind.WARNING);
                    changed = true;
                }
                // The custom equalizer only has its positions checked; it is not validated or
                // replaced.
                if (mdl.CustomEqualizer != null) mdl.CustomEqualizer.CheckFilterPosition();
               

            }

            // Compatibility runs first, because it assigns the unique ids and links that the
            // consistency check looks at.
            CheckHierCompatibility();
            CheckHierConsistency();
        }

        private static void CheckHierConsistency()
        {
            // Only runs when something was loaded. It then groups the live synoptic collection,
            // not synopticCopy, by UniqueId.
            if (synopticCopy.Count() > 0)
            {
                var query = (from x in synoptic
                            group x by x.UniqueId into gr
                             where gr.Count() > 1
                             select gr);
                int cnt = query.Count();
                // Any UniqueId held by two or more objects aborts Load with an exception.
                if (cnt > 0) throw new Exception("duplicate unique id loading system");
            }
        }

        private static void CheckHierCompatibility()
        {
            // A first object with UniqueId 0xFFFF is taken to mean the whole list comes from a
            // format without unique ids. Only the first element is tested.
            if (synopticCopy.Count > 0)
                if (synopticCopy[0].UniqueId == 0xffff)
                {
                    // Ids are numbered in list order starting from 0. For example, three objects
                    // get 0, 1 and 2.
                    UInt16 i = 0;
                    foreach (SynopticObjectModel m in synopticCopy)
                        m.UniqueId = i++;

                    foreach (SynopticObjectModel m in synopticCopy)
                    {
                        if (m.Next != null)
                        {
                            // Next and Prev references are resolved by slave id, line and
                            // controller. A match replaces the reference with the neighbour's new
                            // UniqueId and clears it. Without a match the old reference stays in
                            // place and no id is set.
                            SynopticObjectModel next = synopticCopy.FirstOrDefault(x => x.SlaveID == m.Next.ID && x.SlaveLine == m.Next.Line && x.SlaveControllerID==m.Next.ControllerID);
                            if (next != null)
                            {
                                m.NextId=next.UniqueId;
                                m.Next = null;
                            }
                        }
                        if (m.Prev != null)
                        {
                            SynopticObjectModel prev = synopticCopy.FirstOrDefault(x => x.SlaveID == m.Prev.ID && x.SlaveLine == m.Prev.Line && x.SlaveControllerID==m.Prev.ControllerID);
                            if (prev != null)
                            {
                                m.PrevId=prev.UniqueId;
                                m.Prev = null;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// The static equalizer version is set to the current one before writing, so the saved file
        /// records it.
        /// </summary>
        public static void EqSave(string file, ViewModels.EqualizerViewModel eq)
        {
            EqualizerModel.Version = EqualizerModel.CURRENT_EQ_VERSION;
            using (FileStream stream = File.Create(file))
            {
                DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(EqualizerModel));
                s.WriteObject(stream, eq.Model);
            }

        }

        public static EqualizerModel EqLoad(string file)
        {
            // Reset to 0 before reading, the same pattern Load uses for the model version.
            EqualizerModel.Version = 0;
            EqualizerModel eq;
            using (FileStream stream = File.OpenRead(file))
            {
                DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(EqualizerModel));
                eq = (EqualizerModel)s.ReadObject(stream);
            }
            // Loaded equalizers get the same filter-position check as equalizers loaded with a
            // workspace. They are not validated.
            eq.CheckFilterPosition();
            return eq;

        }

        #endregion
        /**
         * clear copy list
         */
        public static void CopyClear()
        {
            // Only the load buffer is emptied; the live workspace and the registered list are
            // untouched.
            synopticCopy.Clear();
        }
        /**
         * clear all
         */
        public static void ClearAll()
        {
            // Empties only the live workspace. synopticCopy and the registered objects keep their
            // contents.
            ObjList.Clear();
        }

       
        /**
         * return next free id for a synoptic object
         */
        public static UInt16 GetFreeUniqueId()
        {
          
            // Walks the ids in ascending order and returns the first gap. Ids 0, 1, 3 give 2; ids
            // 0, 1, 2 give 3; an empty workspace gives 0. With a repeated id such as 0, 0, 1 the
            // walk stops at the second 0 and returns 1.
            IEnumerable<SynopticObjectModel> ordered = ObjList.OrderBy(x => x.UniqueId);
            UInt16 freeId=0;
            for (int i = 0; i < ordered.Count(); i++)
            {
                
                if (freeId != ordered.ElementAt(i).UniqueId) return freeId;

                freeId++;

            }
            return freeId;
        }



        /**
         * create new object and add it to the sinoptic 
         */
        public static SynopticObjectModel CreateObject(IdentityModel identity, Byte synopticID, Byte subnetID, Double _x, Double _y, SynopticObjectModel _mdl, byte controllerid, UInt16 logicid = 0xFFFF, bool fromRegistration=false, bool autopos=true)
        {
            SynopticObjectModel mdl = null;


            // On the UI thread the work runs directly. From any other thread, Dispatcher.Invoke
            // runs UICreateObject on the UI thread and blocks the caller until it returns the new
            // object.
            if (Application.Current.Dispatcher.CheckAccess()) return UICreateObject(identity, synopticID, subnetID, _x, _y, _mdl, controllerid, logicid, fromRegistration,autopos);
            else
                mdl = (SynopticObjectModel)Application.Current.Dispatcher.Invoke(
                                         DispatcherPriority.Normal,
                                         new CreateObjectDelegate(UICreateObject), identity, synopticID, subnetID, _x, _y, _mdl, controllerid, logicid, fromRegistration,autopos);
            return mdl;

        }


        static int test(int a) { return 1;}

        /**
         * create new object and add it to the sinoptic - called by the gui thread only
         */
        public static SynopticObjectModel UICreateObject(
            IdentityModel identity,
            Byte synopticID,
            Byte subnetID,
            Double _x,
            Double _y,
            SynopticObjectModel _mdl,
            byte controllerid,
            UInt16 logicid = 0xFFFF,
            bool fromRegistration = false,
            bool autopos = true)
        {

            // The free id is computed before the new object is added, so the object itself does
            // not affect the search.
            UInt16 free = GetFreeUniqueId();

            if (!fromRegistration)
            {
                // For objects not coming from registration, 0xFF asks for an automatic slave id:
                // one more than the number of objects already on the same line and controller.
                // With three such objects the new one gets 4.
                if (synopticID == 0xFF)
                    synopticID = (byte)(synoptic.Count(x => x.SlaveLine == subnetID && x.SlaveControllerID==controllerid) + 1);
                else
                {
                    // An explicit slave id that is already taken on the same line and controller
                    // throws. Registered objects skip both this check and the automatic numbering.
                    if (synoptic.FirstOrDefault(x => x.SlaveID == synopticID && x.SlaveLine == subnetID && x.SlaveControllerID==controllerid) != null)
                        throw new Exception("Object already present!");
                }
            }

            App ap = (App)App.Current;

            ap.Log.Log("create obj:" + identity.Brand.ToString()+ "-" + identity.TypeID.ToString(), KindStringPair.EKind.DEBUG);
            
            // The model class is looked up by brand and type. A null assembly name means no
            // dedicated class, and the base model is used instead.
            string modelAssemblyName = TypeDataSource.GetAssemblyName(identity.Brand, identity.TypeID);
            SynopticObjectModel obj = null;
            if (modelAssemblyName != null)
            {
                string classname = TypeDataSource.GetModelName(identity.Brand, identity.TypeID);
                string executable = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string path = Path.GetDirectoryName(executable);
                path = path + Path.DirectorySeparatorChar + modelAssemblyName;
                // The model assembly is loaded from the folder of the running executable, combined
                // with the name TypeDataSource returns.
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(path);
                Type t = assembly.GetType(classname);

                ap.Log.Log("tryto createinstance of " + identity.Brand.ToString() + "-" + identity.TypeID.ToString(), KindStringPair.EKind.DEBUG);

                // The cast with "as" yields null when the created instance is not a
                // SynopticObjectModel, and that case falls through to the default model below.
                obj = Activator.CreateInstance(t) as SynopticObjectModel;
                if (obj != null)
                {
                    obj.SlaveID = synopticID;
                    obj.SlaveLine = subnetID;
                    obj.Identity = new IdentityModel(identity);
                    obj.SlaveControllerID = controllerid;
                    
                    ap.Log.Log("created", KindStringPair.EKind.DEBUG);

                }
            }
           
            // Fallback for unknown types or a failed cast. The object gets the same address fields
            // and a new IdentityModel built from identity.
            if (obj == null)
            {
                obj = new SynopticObjectModel();
                obj.SlaveID = synopticID;
                obj.SlaveLine = subnetID;
                obj.Identity = new IdentityModel(identity);
                obj.SlaveControllerID = controllerid;
                ap.Log.Log("created default", KindStringPair.EKind.DEBUG);

            }

            obj.Y = _y;
            obj.X = _x;
            obj.Autopos = autopos;
            
            if (_mdl != null)
            {
                // A template object brings its own UniqueId and links. If that id is already in
                // the live workspace, creation stops with an exception before anything is added.
                // This also applies to registration.
                SynopticObjectModel check = synoptic.FirstOrDefault(x=>x.UniqueId==_mdl.UniqueId);
                if (check != null) throw new Exception("duplicate unique id");

                obj.UniqueId = _mdl.UniqueId;
                obj.PrevId=_mdl.PrevId;
                obj.NextId=_mdl.NextId;
            }
            else
            {
                obj.UniqueId = free;
            }

            // Automatic chaining applies only when the hierarchy option is on and the object is
            // neither built from a template nor registered.
            if ((((App)Application.Current).Options2.Hierarchy) && (_mdl==null)&&(!fromRegistration))
            {

                // The neighbour is the object at slave id minus one on the same line and
                // controller; a slave id of 0 wraps to 255 through the byte cast. For example, new
                // slave 5 links to slave 4 only if slave 4 has no NextId yet (0xFFFF).
                SynopticObjectModel prev = GetModel((byte)(obj.SlaveID - 1), obj.SlaveLine,obj.SlaveControllerID, fromRegistration);

                if (prev != null)
                {
                    if (prev.NextId == 0xffff)
                    {
                        obj.PrevId = prev.UniqueId;
                        prev.NextId = obj.UniqueId;
                    }
                }
            }
           
            if (fromRegistration)
            {

                ap.Log.Log("registered addobject ("+(controllerid+1).ToString()+"."+(subnetID+1).ToString()+"."+synopticID.ToString()+") - "+obj.Identity.Description, KindStringPair.EKind.DEBUG);

                lock(registeredObjects) { registeredObjects.Add(obj); }
            }
            else
            {
                // This "synoptic addobject" line, together with the earlier "create obj:" line, is
                // what CreateWorkspaceFromLogFile parses back, so changing either format breaks
                // that method.
                ap.Log.Log("synoptic addobject (" + (controllerid + 1).ToString()+"."+(subnetID + 1).ToString() + "." + synopticID.ToString() + ") - " + obj.Identity.Description, KindStringPair.EKind.DEBUG);
                lock(synoptic) { synoptic.Add(obj); }
                // The count is tested after the add, so the object that crosses 65535 stays in the
                // workspace when the exception is thrown.
                if (ObjList.Count > 65535) throw new Exception("al momento supporto solo 16 bit per l'univoco dello slave");
            }

            return obj;
        }
         /// <summary>
         /// Finds an object by slave id, line and controller in either the registered list or the
         /// live workspace, returning null when nothing matches.
         /// </summary>
         public static SynopticObjectModel GetModel(byte _id, byte _subnetId, byte controllerid, bool fromRegistration=false)
        {
            SynopticObjectModel mdl;
            if (fromRegistration)
                mdl= registeredObjects.FirstOrDefault(x => x.SlaveID == _id && x.SlaveLine == _subnetId && x.SlaveControllerID==controllerid);
             else
                mdl = synoptic.FirstOrDefault(x => x.SlaveID == _id && x.SlaveLine == _subnetId && x.SlaveControllerID==controllerid);

              return mdl;
        }

         public static void Remove00()
         {
             SynopticObjectModel mdl = synoptic.FirstOrDefault(x => x.SlaveID == 0 && x.SlaveLine == 0);
             if (mdl != null) synoptic.Remove(mdl);
             (((App)App.Current).MainWindow.DataContext as NorroVia.ViewModels.SynopticViewModel).FireAllProperties();
         }



        /**
         * remove given object from the sinoptic
         */
         public static void Remove(UInt16 uniqueid)
         {
             // Before removal, the neighbours' links pointing back to this object are reset to
             // 0xFFFF, the value used throughout for "no link". The string-id refresh runs even
             // when no object has the given id.
             SynopticObjectModel mdl = synoptic.FirstOrDefault(x => x.UniqueId == uniqueid);
             if (mdl != null)
             { 
                 if (mdl.NextId!=0xffff)
                 {
                    SynopticObjectModel next = synoptic.FirstOrDefault(x => x.UniqueId == mdl.NextId);
                    if (next != null) next.PrevId = 0xffff;
                 }
                  if (mdl.PrevId!=0xffff)
                 {
                    SynopticObjectModel prev = synoptic.FirstOrDefault(x => x.UniqueId == mdl.PrevId);
                    if (prev != null) prev.NextId = 0xffff;
                 }
                 
                 synoptic.Remove(mdl);
                 
             }
                 (((App)App.Current).MainWindow.DataContext as NorroVia.ViewModels.SynopticViewModel).FireStringID();
                 

         }

         /**
          * set physical addres undefined in synoptic view
          */
         internal static void ResetPhysicalAddresses()
         {

             // Addresses are reset in parallel, so the objects are processed in no fixed order and
             // ResetPhysicalAddress runs concurrently on different objects.
             Parallel.ForEach(synoptic, (mdl) => { mdl.ResetPhysicalAddress(); });
           
         }
         /**
          * prepara il sistema a andare on-line
          */
         internal static void PrepareToOnline()
         {
             ((App)Application.Current).svm.LogicIdSupported = true;
             ((App)Application.Current).svm.MatchDone = false;
             ((App)Application.Current).svm.MatchGoDone = false;
             
             // Empties the registered list so discovery starts from nothing, then marks every
             // workspace object's physical address as undefined.
             registeredObjects.Clear();
             ResetPhysicalAddresses();
             
         }

         /**
          * chiude tutte le finestre di gruppi e dettagli
          */
         internal static void CloseAllWindows()
         {
             // Only windows whose exact type is GroupView or ObjectDetailView are closed;
             // subclasses are left open.
             foreach (Window w in Application.Current.Windows)
             {
                 if (w.GetType() == typeof(NorroVia.Views.GroupView))
                     w.Close();
                 if (w.GetType() == typeof(NorroVia.Views.ObjectDetailView))
                     w.Close();
             }
         }

         /**
          * check if the system startup is done
          */
         internal static bool IsStartupFinished()
         {
             foreach (SynopticObjectModel mdl in registeredObjects)
             {
                 // An unfinished object always logs its startup status. It blocks the result only
                 // when ForceError is not set, so forced-error objects count as finished. An empty
                 // registered list returns true.
                 if (!mdl.IsStartupFinished()) { mdl.LogStartupStatus(); if (!mdl.ForceError) return false; }
             }
             return true;
         }

         internal static bool IsSynopticStartupFinished()
         {
             // Same test over the live workspace, without logging and without the ForceError
             // exception.
             foreach (SynopticObjectModel mdl in synoptic)
             {
                 if (!mdl.IsStartupFinished()) return false;
             }
             return true;
         }

         /**
         * check if workspace is acceptable
         */
         public static bool HasSynoptic
         {


             get
             {
                 // An empty workspace is never acceptable.
                 if (synoptic.Count == 0) return false;

                 // With auto-ignore on, one matched object that is not ignored is enough. When
                 // logic ids are supported, HasOneCorrect must also find at least one unique,
                 // assigned logic id.
                 if (((App)Application.Current).Options2.AutoIgnore)
                 {
                     //at least one not ignore
                     var query = (from x in synoptic
                                  where ((SynopticObjectModel.EMatchStatus.MATCHED == x.Matched) &&  (!x.Ignore))
                                  select x);

                     if (query.Count() == 0) return false;

                     if ((((App)Application.Current).svm.LogicIdSupported) && (!HasOneCorrect())) return false;
                 
                 }
                 else
                 {
                     // Without auto-ignore, every non-ignored object must be matched. When logic
                     // ids are supported, the workspace ids must also be fully OK: no duplicates
                     // and none left at 0xFFFF.
                     var query =(from x in synoptic
                                  where (!x.Ignore)&&(!(x.Matched==SynopticObjectModel.EMatchStatus.MATCHED))
                                 select x);

                     if (query.Count() > 0) return false;
                     if ((GetIdLogicStatusSynoptic(false) != EIdLogicStatus.OK)&&(((App)Application.Current).svm.LogicIdSupported)) return false;
                 }



                 

                 return true;
             }

         }

         internal static byte GetIdFromControllerLine(byte cid, byte line)
         {
             // Counts the objects already on the given physical controller and line and returns
             // the next position. With 4 such objects it returns 5. Counts above 255 throw.
             var query = (from x in synoptic
                          where (x.physicalControllerID==cid)&&(x.physicalLine==line)
                          select x);

             int cnt = query.Count();
             if (cnt > 255) throw new Exception("to many id from controller-line");

             return (byte)(cnt+1);
         }


       
         /*
          * return if the id are corrects
          */
         internal static  EIdLogicStatus GetIdLogicStatus(bool log = false)
         {
             // Works on registered objects that do not have ForceError set. Objects sharing any
             // LogicID give DOUBLE, and that includes 0xFFFF, so two objects still at 0xFFFF
             // report DOUBLE rather than NOT_SAVED. No registered objects gives OK.
             var query = (from x in RegisteredObjects
                          where !(x.ForceError)
                          group x by x.LogicID
                       into gr
                              where gr.Count() > 1
                              select gr);

             int cnt = query.Count();
             if (cnt > 0)
             {
                 if (log)
                 {
                     
                         string msg = "registered objs: not unique logic id";
                         foreach (var a in query)
                             foreach (var b in a)
                                 msg = msg + b.GetStringId() + "("+ b.LogicID.ToString()+ "),";
                         ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
                     
                 }
                 return EIdLogicStatus.DOUBLE;
             }

             // Reached only without duplicates. A single object left at 0xFFFF gives NOT_SAVED,
             // and only the first such object is named in the log.
             var query2 = (from x in RegisteredObjects
                           where (!x.ForceError) && (x.LogicID == 0xFFFF)
                          select x);
             cnt = query2.Count();
             if (cnt > 0)
             {
                 if (log)
                 {
                     SynopticObjectModel objToTestid = query2.FirstOrDefault();
                     string msg = "registered objs: not saved logic id";
                     msg = msg + objToTestid.GetStringId();
                     ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
                 }
                 return EIdLogicStatus.NOT_SAVED;
             }

             return EIdLogicStatus.OK;
         }


         /// <summary>
         /// Returns false as soon as any assigned id is shared among non-ignored objects. Otherwise
         /// it returns true if at least one non-ignored object has an assigned id. Ids 5, 5, 7 give
         /// false here.
         /// </summary>
         internal static bool HasOneCorrectold()
         {


             var query2 = (from x in synoptic
                           where (!x.Ignore) && (!(x.LogicID == 0xFFFF))
                           select x);
             var query = (from x in synoptic
                          where (!x.Ignore)&& (!( x.LogicID == 0xFFFF))
                          group x by x.LogicID
                       into gr
                              where gr.Count() > 1
                              select gr);

             int cnt = query.Count();
             if (cnt > 0)
             {
                 return false;
             }

            
            

            
             return query2.Count() > 0;
         }
         /*
          * return if at least one is correctcs
          */
         internal static bool HasOneCorrect()
         {
             // Returns true when at least one assigned id belongs to exactly one non-ignored
             // object, even if other ids are duplicated. Ids 5, 5, 7 give true because of 7;
             // all-0xFFFF gives false.
             var query = (from x in synoptic
                          where (!x.Ignore) && (!(x.LogicID == 0xFFFF))
                          group x by x.LogicID
                       into gr
                              where gr.Count() == 1
                              select gr);

             int cnt = query.Count();
             if (cnt == 0)
             {
                 return false;
             }

           

             return true;
         }

         internal static void DoAutoIgnore()
         {

             // Every non-ignored object whose assigned LogicID is shared gets AutoIgnore. With ids
             // 5, 5, 7 both objects holding 5 are flagged and the one with 7 is not.
             var query = (from x in synoptic
                          where (!x.Ignore) && (!(x.LogicID == 0xFFFF))
                          group x by x.LogicID
                       into gr
                              where gr.Count() > 1
                              select gr);

             int cnt = query.Count();
             if (cnt > 0)
             {
                 foreach (var a in query)
                     foreach (var b in a)
                     {
                         string msg = b.GetStringId()+": autoignored, logicid: "+ b.LogicID.ToString(); 
                         ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
                         
                         b.AutoIgnore = true;
                     }
             }



             // Non-ignored objects still at 0xFFFF are flagged as well. After both passes, only
             // objects with a unique, assigned id remain unflagged.
             var query2 = (from x in synoptic
                          where (!x.Ignore) && (x.LogicID == 0xFFFF)
                          select x);

             foreach (SynopticObjectModel b in query2)
             {
                 string msg = b.GetStringId() + ": autoignored, logicid: " + b.LogicID.ToString();
                 ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
                 
                 b.AutoIgnore = true;
             }
           
         }

        

         /*
          * return if the id are corrects
          */
         internal static EIdLogicStatus GetIdLogicStatusSynoptic(bool log = false)
         {
             // Same rules as GetIdLogicStatus, applied to the live workspace and skipping ignored
             // objects as well as forced errors. Here the duplicate list is logged as a warning,
             // and the not-saved case as debug.
             var query = (from x in synoptic
                          where (!x.Ignore)&&(!(x.ForceError))
                          group x by x.LogicID
                       into gr
                              where gr.Count() > 1
                              select gr);

             int cnt = query.Count();
             if (cnt > 0)
             {
                 if (log)
                 {
                     string msg = "workspace: not unique logic id";
                     foreach (var a in query)
                         foreach (var b in a)
                             msg = msg + b.GetStringId() +"("+b.LogicID.ToString()+"),";
                     ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.WARNING);
                 }
                 return EIdLogicStatus.DOUBLE;
             }

             var query2 = (from x in synoptic
                          where (x.LogicID == 0xFFFF) && (!x.Ignore) && (!(x.ForceError))
                          select x);
             cnt = query2.Count();
             if (cnt > 0)
             {
                 if (log)
                 {
                     SynopticObjectModel objToTestid = query2.FirstOrDefault();
                     string msg = "workspace: not saved logic id";
                     msg = msg + objToTestid.GetStringId();
                     ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
                 }
                 return EIdLogicStatus.NOT_SAVED;
             }

             return EIdLogicStatus.OK;
         }

         internal static SynopticObjectModel GetObjectByUniqueId(UInt16 id)
         {
             // Returns the first object with this id, or null.
             return synoptic.FirstOrDefault(x => x.UniqueId == id);
         }

         /**
          * crea link tra oggetti rispetto ad indirizzi 
          */
         internal static void CreateDefaultLink()
         {
             // Links each object to the one at slave id minus one on the same line and controller.
             // This happens only while that neighbour has no NextId; the object's own PrevId is
             // overwritten. Slaves 1, 2, 3 on one line end up chained 1→2→3.
             foreach (SynopticObjectModel m in ObjList)
             {

                 SynopticObjectModel prev = GetModel((byte)(m.SlaveID - 1), m.SlaveLine, m.SlaveControllerID);

                 if (prev != null)
                 {
                     if (prev.NextId == 0xffff)
                     {
                         m.PrevId = prev.UniqueId;
                         prev.NextId = m.UniqueId;
                     }
                 }
             }
         }

         internal static void CloseVMWindows()
         {
             // Closes windows whose view model is, or derives from, SynopticObjectViewModel or
             // AlgorithmViewModel, and windows whose view model type is exactly GroupViewModel.
             // Windows without a ViewModelBase context are left alone.
             foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
             {
                 ViewModels.ViewModelBase vm = w.DataContext as ViewModels.ViewModelBase;
                 if (vm != null)
                 {
                     ViewModels.SynopticObjectViewModel svm = vm as ViewModels.SynopticObjectViewModel;
                     if (svm != null)
                     {
                         w.Close();
                     }
                     else
                     {
                         ViewModels.AlgorithmViewModel avm = vm as ViewModels.AlgorithmViewModel;
                         if (avm != null)
                         {
                             w.Close();
                         }
                     }
                     if (vm.GetType() == typeof(ViewModels.GroupViewModel))
                         w.Close();
                 }
             }
         }

         internal static void CloseVMWindowsGroupsAndAlgo()
         {
             foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
             {
                 ViewModels.ViewModelBase vm = w.DataContext as ViewModels.ViewModelBase;
                 if (vm != null)
                 {
                    
                     // Unlike CloseVMWindows, both types must match exactly, and object-detail
                     // windows stay open.
                     if ((vm.GetType() == typeof(ViewModels.GroupViewModel))|| (vm.GetType() == typeof(ViewModels.AlgorithmViewModel)))
                         w.Close();
                 }
             }
         }

         /*
          * crea il workspace in base a percorsi sul log file (rx)
          */
         internal static void CreateWorkspaceFromLogFile(string filename)
         {
             // Reads back only the log section between the first "loading:" line and the next one;
             // ok turns on at the first and the loop stops at the second.
             bool ok = false;

             string[] logs = System.IO.File.ReadAllLines(filename);
             SynopticObjectModel mdl = null;
             ushort cntunique = 0;
             foreach (string line in logs)
             {
                 // Lines before the first "loading:" are ignored, and if there is only one,
                 // parsing runs to the end of the file.
                 if (line.Contains("loading:"))
                 {
                     if (ok) break; else ok = true;
                 }

                 if (ok)
                 {
                     if (line.Contains("create obj"))
                     {
                         string[] vals = line.Split(':');
                         // The fifth ':'-separated field holds the "Brand-TypeID" pair that
                         // UICreateObject writes after "create obj:". It is parsed as two bytes
                         // into a fresh base model.
                         string[] ids = vals[4].Split('-');
                         mdl = new SynopticObjectModel();
                         mdl.Identity.Brand = Byte.Parse(ids[0]);
                         mdl.Identity.TypeID = Byte.Parse(ids[1]);

                     }

                     if (line.Contains("synoptic addobject"))
                     {
                         // The line is split on spaces. The fourth field is the "(c.l.s)" address
                         // and the sixth is the description, so a description containing spaces
                         // keeps only its first word.
                         string[] vals = line.Split(' ');
                        string[] pos=vals[3].Split('.');
                        string s = pos[0].Substring(1);
                        mdl.SlaveControllerID =(byte)(Byte.Parse(s)-1);
                        mdl.SlaveLine = (byte)(Byte.Parse(pos[1])-1);
                        s = pos[2].Substring(0, pos[2].Length-1);
                        mdl.SlaveID = (Byte.Parse(s));
                        // Unique ids are handed out in log order from 0, ignoring the ids the
                        // objects had when the log was written.
                        mdl.UniqueId = cntunique++;
                        mdl.Identity.Description = vals[5];
                        // Objects are appended to synopticCopy without clearing it first, so
                        // earlier contents stay in front of them.
                        synopticCopy.Add(mdl);

                     }
                 }
             }
         }
    }
}

/*
 * Keeps a program-wide static registry of algorithms as two parallel lists, the serializable
 * models and their view models, matched by ID. CreateAlgo and CreateAlgoEq build a view model with
 * a fresh ID and a default name but do not register it; AlgoAdd then appends the view model and
 * its model together. Load rebuilds both lists from a JSON file, creating one view model per
 * stored model according to its kind, and Save writes the model list back; both force the .rda
 * extension. The deletion paths clean up a view model, remove it from both lists and close any
 * window bound to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using NorroVia.ViewModels;
using NorroVia.Utils;
using NorroVia.Views;
using System.Runtime.Serialization.Json;
using System.IO;
using Microsoft.Win32;

namespace NorroVia.Models
{
    public static class AlgorithmDataSource
    {
        public enum EAlgoKind
        {
            MASTER,
            TILT,
            CURVE,
            SUBCURVE,
            EQ,
        }

        /// <summary>
        /// Order of a shelving filter (ShelvingOrderConverter).
        /// </summary>
        public enum EShelvingOrder
        {
            e2ndOrder,
            e4thOrder,
        }

        /// <summary>
        /// Save serializes this list and Load replaces it wholesale. GetNewId reads only its last
        /// entry, so new IDs stay unique only while the entries are in ascending ID order.
        /// </summary>
        private static List<AlgorithmModel> algoModelList = new List<AlgorithmModel>();
        public static List<AlgorithmModel> AlgoModelList { get { return algoModelList; } }        

        /// <summary>
        /// Each view model here pairs with the model of the same ID in algoModelList, and
        /// DeleteAlgo uses that ID to remove both.
        /// </summary>
        private static ObservableCollection<AlgorithmViewModel> algoViewModelList =
            new ObservableCollection<AlgorithmViewModel>();
        public static ObservableCollection<AlgorithmViewModel> AlgoViewModelList
        {
            get { return algoViewModelList; }
        }

        /// <summary>
        /// Maps an algorithm kind to the window type that edits it; SUBCURVE and any other unlisted
        /// kind yield null.
        /// </summary>
        public static System.Type AlgoType(EAlgoKind arg)
        {
            switch (arg)
            {
                case EAlgoKind.MASTER:
                    return typeof(AlgoDelayView);
                case EAlgoKind.TILT:
                    return typeof(AlgoTiltView);
                case EAlgoKind.CURVE:
                    return typeof(AlgoCurveView);
                case EAlgoKind.EQ:
                    return typeof(AlgoEqView);
            }
            return null;
        }

        /// <summary>
        /// Returns one past the ID of the last model in the list, or 0 when the list is empty: with
        /// models holding IDs 0, 1 and 4, the next ID is 5. CreateAlgo does not register what it
        /// builds, so two creations without an AlgoAdd between them get the same ID.
        /// </summary>
        private static int GetNewId()
        {
            if (AlgoModelList.Count == 0)
                return 0;
            return AlgoModelList[AlgoModelList.Count - 1].ID + 1;
        }

        public static void NotifyChanged()
        {
            foreach (var vm in algoViewModelList)
            {
                vm.Refresh();
            }
        }

        /// <summary>
        /// These are the concrete model types the JSON serializer must know, so that entries of the
        /// List&lt;AlgorithmModel&gt; round-trip as their real subclasses. A new model kind stored
        /// in the list has to be added here.
        /// </summary>
        private static Type[] knownTypes = new Type[] 
        { 
            typeof(AlgoDelayModel),
            typeof(AlgoTiltModel),
            typeof(AlgoCurveModel),
            typeof(AlgoEqModel),            
        };

        /// <summary>
        /// Closes the first open AlgoEqView window whose EQ view model has the given ID, then
        /// releases the multicast address of the registered EQ view model with that ID. A null ID
        /// does nothing, and the view model stays in both lists.
        /// </summary>
        public static void ResetAlgoEq(int? algoEqId)
        {
            if (!algoEqId.HasValue) return;
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(AlgoEqView))
                {
                    AlgoEqViewModel eqVm = w.DataContext as AlgoEqViewModel;
                    if (eqVm != null && eqVm.ID == algoEqId && algoEqId.HasValue)
                    {
                        w.Close();
                        break;
                    }
                }
            }
            // This lookup runs even when no window was closed, so the address is released whenever
            // a matching EQ is registered.
            AlgoEqViewModel aeq = (AlgoEqViewModel)AlgoViewModelList.Where(x => x.ID == algoEqId && algoEqId.HasValue && x.Kind == EAlgoKind.EQ).FirstOrDefault();
            if (aeq != null)
            {
                MulticastManager.ReleaseAddress(aeq.MulticastAddress);
            }
        }

        /// <summary>
        /// Returns the registered EQ view model with the given ID. When the ID is null or no EQ
        /// matches, it builds a new one from custEq, or from a default 8-filter equalizer if custEq
        /// is null, and sets isEqCopied to true. A newly built EQ is not registered, so the caller
        /// must pass it to AlgoAdd to keep it.
        /// </summary>
        public static AlgoEqViewModel GetAlgoEq(int? ID, CustomEqualizerModel custEq, out bool isEqCopied)
        {
            AlgoEqViewModel aeq = null;
            isEqCopied = false;
            if (ID != null)
            {
                aeq = AlgoViewModelList.Where(x => x.ID == ID && ID != null && x.Kind == EAlgoKind.EQ).FirstOrDefault() as AlgoEqViewModel;
            }
            if (aeq == null)
            {
                if (custEq == null)
                    custEq = new CustomEqualizerModel(8, 8);
                aeq = CreateAlgoEq(custEq);
                isEqCopied = true;
            }
            return aeq;
        }

        /// <summary>
        /// Builds an unregistered view model of the requested kind with a fresh ID and a name such
        /// as "Tilt 3". EQ goes through CreateAlgoEq with a default 8-filter equalizer, and
        /// SUBCURVE or any other kind returns null.
        /// </summary>
        public static AlgorithmViewModel CreateAlgo(EAlgoKind kind)
        {
            switch (kind)
            {
                case EAlgoKind.MASTER:
                    {
                        AlgoDelayModel adModel = new AlgoDelayModel();
                        int newId = GetNewId();
                        adModel.ID = newId;
                        adModel.Name = "Master " + newId.ToString();
                        return new AlgoDelayViewModel(adModel, typeof(AlgoDelayView));
                    }
                case EAlgoKind.TILT:
                    {
                        AlgoTiltModel adModel = new AlgoTiltModel();
                        int newId = GetNewId();
                        adModel.ID = newId;
                        adModel.Name = "Tilt " + newId.ToString();
                        return new AlgoTiltViewModel(adModel, typeof(AlgoTiltView));
                    }
                case EAlgoKind.CURVE:
                    {
                        AlgoCurveModel adModel = new AlgoCurveModel();
                        int newId = GetNewId();
                        adModel.ID = newId;
                        adModel.Name = "Curve " + newId.ToString();
                        return new AlgoCurveViewModel(adModel, typeof(AlgoCurveView));
                    }
                case EAlgoKind.EQ:
                    return CreateAlgoEq(new CustomEqualizerModel(8, 8));                    
                default:
                    return null;
            }

        }

        /// <summary>
        /// AlgoEqModel keeps its own CustomEqualizerModel and copies custEq's settings into it, so
        /// the model never holds custEq itself.
        /// </summary>
        public static AlgoEqViewModel CreateAlgoEq(CustomEqualizerModel custEq)
        {
            AlgoEqModel eqModel = new AlgoEqModel(custEq);
            int newId = GetNewId();
            eqModel.ID = newId;
            eqModel.Name = "Equalizer " + newId.ToString();
            return new AlgoEqViewModel(eqModel, typeof(AlgoEqView));
        }

        /// <summary>
        /// CleanUp runs first, while the view model is still registered. Then the model and the
        /// view model with the same ID are removed from their lists, and the first window whose
        /// DataContext is this view model is closed. Missing entries are skipped silently.
        /// </summary>
        public static void DeleteAlgo(AlgorithmViewModel avm)
        {
            avm.CleanUp();
            int id = avm.ID;
            AlgorithmModel algoToDelete = AlgoModelList.
                FirstOrDefault(mdl => mdl.ID == id);
            if (algoToDelete != null)
            {
                algoModelList.Remove(algoToDelete);
            }

            AlgorithmViewModel algoVmToDelete = AlgoViewModelList.
                FirstOrDefault(mdl => mdl.ID == id);
            if (algoVmToDelete != null)
            {
                algoViewModelList.Remove(algoVmToDelete);
            }

            foreach (Window w in Application.Current.Windows)
            {
                if (w.DataContext == avm)
                {
                    w.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Empties both lists without calling CleanUp or closing windows.
        /// </summary>
        public static void Reset()
        {
            algoModelList.Clear();
            algoViewModelList.Clear();
        }

        /// <summary>
        /// Changes path to the .rda extension and hands it back through ref, so the caller learns
        /// which file was actually read. Both lists are cleared before the file is opened, so a
        /// missing or unreadable file leaves the registry empty while the exception propagates.
        /// </summary>
        public static void Load(ref string path)
        {
            path = Path.ChangeExtension(path, "rda");

            Reset();
            using (FileStream fs1 = File.OpenRead(path))
            {
                DataContractJsonSerializer s =
                    new DataContractJsonSerializer(typeof(List<AlgorithmModel>), knownTypes);
                AlgorithmDataSource.algoModelList =
                    (List<AlgorithmModel>)s.ReadObject(fs1);
            }
            // Each model gets the view model class for its kind, and UpdateViewModels runs on it
            // before it is registered.
            AlgorithmViewModel avm = null;
            foreach (AlgorithmModel adm in algoModelList)
            {
                switch (adm.Kind)
                {
                    case EAlgoKind.CURVE:
                        avm = new AlgoCurveViewModel((AlgoCurveModel)adm, typeof(AlgoCurveView));
                        break;
                    case EAlgoKind.TILT:
                        avm = new AlgoTiltViewModel((AlgoTiltModel)adm, typeof(AlgoTiltView));
                        break;
                    case EAlgoKind.MASTER:
                        avm = new AlgoDelayViewModel((AlgoDelayModel)adm, typeof(AlgoDelayView));
                        break;
                    case EAlgoKind.EQ:
                        avm = new AlgoEqViewModel((AlgoEqModel)adm, typeof(AlgoEqView));
                        break;
                }
                avm.UpdateViewModels();
                algoViewModelList.Add(avm);
            }
        }

        /// <summary>
        /// Writes only the model list, overwriting any existing file at the .rda path, which is
        /// returned through ref as in Load. View models are not saved; Load recreates them from the
        /// models.
        /// </summary>
        public static void Save(ref string path)
        {
            path = Path.ChangeExtension(path, "rda");

            using (FileStream fs1 = File.Create(path))
            {
                DataContractJsonSerializer s =
                    new DataContractJsonSerializer(typeof(List<AlgorithmModel>), knownTypes);
                s.WriteObject(fs1, algoModelList);
            }
        }

        /// <summary>
        /// Registers a view model and its Model together. This is the step that makes an ID from
        /// CreateAlgo count for the next GetNewId.
        /// </summary>
        internal static void AlgoAdd(AlgorithmViewModel algoVm)
        {
            AlgorithmDataSource.AlgoViewModelList.Add(algoVm);
            AlgorithmDataSource.AlgoModelList.Add(algoVm.Model);
        }

        internal static void RefreshModeRelatedStuff()
        {
            foreach (var avm in AlgorithmDataSource.AlgoViewModelList)
            {

            }
        }

        /// <summary>
        /// Deletes every algorithm whose Count is zero. Each deletion changes AlgoViewModelList,
        /// which would break the running foreach, so the scan breaks out and starts over until a
        /// full pass finds nothing to delete.
        /// </summary>
        internal static void DeleteEmptyAlgos()
        {
            bool repeat;
            do
            {
                repeat = false;
                foreach (var avm in AlgorithmDataSource.AlgoViewModelList)
                {
                    if (avm.Count == 0)
                    {
                        AlgorithmDataSource.DeleteAlgo(avm);
                        repeat = true;
                        break;
                    }
                }
            } while (repeat);
        }

        /// <summary>
        /// Removes the synoptic object from each registered algorithm through ObjDel, then lets
        /// DeleteEmptyAlgos delete any algorithm left empty.
        /// </summary>
        internal static void RemoveObject(SynopticObjectViewModel sovm, object algoKind = null)
        {
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                if (algoKind != null && avm.Kind == (EAlgoKind)algoKind)
                {
                    avm.ObjDel(sovm, false);
                }
                else
                {
                    avm.ObjDel(sovm, false);
                }
            }
            DeleteEmptyAlgos();
        }
    }
}

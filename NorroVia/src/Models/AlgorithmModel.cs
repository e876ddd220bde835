/*
 * A serializable base class for algorithm settings, three derived settings types, and a camera
 * preset record. Each subclass constructor stamps its Kind and default values. DataContract
 * serialization restores objects without running constructors or field initializers, so those
 * defaults apply only to newly created objects.
 */
namespace NorroVia.Models
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.Windows;

    using NorroVia.Utils;

    [DataContract]
    public class AlgorithmModel
    {
        /// <summary>
        /// Kind decides which view model class Load builds for a stored entry.
        /// </summary>
        [DataMember]
        public AlgorithmDataSource.EAlgoKind Kind { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int ID { get; set; }

        public ObservableCollection<ObjRefModel> ObjList { get { return objList; } }

        /// <summary>
        /// The DataMember sits on the private field, so the collection is serialized while callers
        /// get only a getter and edit its contents in place.
        /// </summary>
        [DataMember]
        private ObservableCollection<ObjRefModel> objList = 
            new ObservableCollection<ObjRefModel>();

        public AlgorithmModel()
        {
        }

        public enum EAlgoError
        {
            NONE,
            NOT_SUB,
            DIFFERENT,
            READ_ONLY,
        }

        /// <summary>
        /// Defaults to false; AlgoDelayModel overrides it to return true.
        /// </summary>
        public virtual bool DifferentObjTypeAllowed { get { return false; } }
    }

    [DataContract]
    class AlgoCurveModel : AlgorithmModel
    {
        public AlgoCurveModel()
        {
            Kind = AlgorithmDataSource.EAlgoKind.CURVE;
            Angle = 110;
            GroupBy = 1;
            Distance = 2.5;
        }

        [DataMember]
        public double Angle { get; set; }

        [DataMember]
        public int GroupBy { get; set; }

        [DataMember]
        public double Distance { get; set; }
    }
    
    [DataContract]
    class AlgoDelayModel : AlgorithmModel
    {
        public AlgoDelayModel()
        {
            Kind = AlgorithmDataSource.EAlgoKind.MASTER;
            DelayMeters = 0;
            Gain = 0;
        }

        [DataMember]
        public double DelayMeters { get; set; }

        [DataMember]
        public float Gain { get; set; }

        public override bool DifferentObjTypeAllowed { get { return true; } }

        [DataMember]
        public bool InvertPhase { get; set; }
    }

    [DataContract]
    class CameraPresetItemModel
    {
        [DataMember]
        public string PresetName { get; set; }

        [DataMember]
        public Point TopLeft { get; set; }

        [DataMember]
        public double Zoom { get; set; }

        public CameraPresetItemModel(string name)
        {
            PresetName = name;
            Zoom = 1;
            TopLeft = new Point(0, 0);
        }
    }
}

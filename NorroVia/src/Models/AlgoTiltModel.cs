/*
 * Serializable tilt settings: the constructor tags the model as TILT and starts it at a distance
 * of 1 and an angle of -10, defaults that apply only to newly built objects.
 */
namespace NorroVia.Models
{
    using System.Runtime.Serialization;
    
    [DataContract]
    class AlgoTiltModel : AlgorithmModel
    {
        public AlgoTiltModel()
        {
            Kind = AlgorithmDataSource.EAlgoKind.TILT;
            Distance = 1;
            Angle = -10;
        }

        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public double Angle { get; set; }
    }
    
}

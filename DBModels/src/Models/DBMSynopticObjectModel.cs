/*
 * Base for motorized models. It adds engine fault, warning, status, enable and target-angle
 * properties, none of which is saved. It finds its property view by looking up the assembly
 * registered for the instance's BrandID and TypeID and asking it for DBModels.Views.MMultiView.
 */
using NorroVia.Models;
using System;
using System.Windows;
using System.Runtime.Serialization;
using System.Reflection;
using System.Windows.Threading;
using DBModels.Views;
using NorroVia.ViewModels;

namespace DBModels.Models
{
    [DataContract]
    internal class DBMSynopticObjectModel : DBSynopticObjectModel
    {
        public DBMSynopticObjectModel() : base()
        {
            
        }

        public double GoToAngle { get; set; }
        // Fault Status
        public byte EngineFaultStatus { get; set; }
        // Fault Descriptor
        public byte EngineFaultDescriptor { get; set; }
        public bool EngineFault { get; set; }        
        public bool EngineWarning { get; set; }
        // Engine Status: enabled (set ON) or disabled (set OFF)
        public byte EngineStatus { get; set; }
        // EngineEnable: motors inhibit switch
        public bool EngineEnable { get; set; }

        public override Type PropertyViewType
        {
            get
            {
                // Uses the inherited instance IDs, not static type fields; Assembly.GetType
                // returns null when the assembly has no such view type.
                String assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
                Assembly assembly = TypeDataSource.GetAssembly(assemblyName);
                return assembly.GetType("DBModels.Views.MMultiView");
            }
        }

    }
}

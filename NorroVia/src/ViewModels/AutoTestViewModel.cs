using System.Collections.Generic;
using System.Windows;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Auto test of the objects selected when the test starts. The electronic check reports, for
    /// each object, its communication, device test and fault state in the output window; closing
    /// the test resets the objects' test state.
    /// </summary>
    public class AutoTestViewModel : ViewModelBase
    {
        private List<SynopticObjectViewModel> objects;

        public AutoTestViewModel(List<SynopticObjectViewModel> selection)
        {
            // A copy, so later selection changes do not change the tested objects.
            objects = new List<SynopticObjectViewModel>(selection);
        }

        public void ElectronicCheck()
        {
            App app = (App)Application.Current;
            int faults = 0;
            app.Log.Log("auto test: electronic check of " + objects.Count.ToString() + " objects", KindStringPair.EKind.INFO);
            foreach (SynopticObjectViewModel sovm in objects)
            {
                string state = "OK";
                if (sovm.CommStatusFault != false)
                    state = "no communication";
                else if (!sovm.AutoTest(false, false, false))
                    state = "test failed";
                else if (sovm.ElectronicFault)
                    state = "electronic fault";
                else if (sovm.GeneralHwFault)
                    state = "hardware fault";
                if (state != "OK")
                    faults++;
                app.Log.Log("auto test " + sovm.StringID + " (" + sovm.Description + "): " + state,
                    state == "OK" ? KindStringPair.EKind.INFO : KindStringPair.EKind.FAULT);
            }
            app.Log.Log("auto test: " + faults.ToString() + " objects with faults", faults == 0 ? KindStringPair.EKind.INFO : KindStringPair.EKind.WARNING);
        }

        public void Close()
        {
            foreach (SynopticObjectViewModel sovm in objects)
            {
                sovm.AutoTest(false, false, true);
            }
            objects.Clear();
        }
    }
}

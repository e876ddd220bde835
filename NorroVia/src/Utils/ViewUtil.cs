/*
 * Fills in tick marks on custom slider and meter templates. CreateSliderTickbar gives a slider's
 * bottom tick bar a fixed, unevenly spaced scale from 10 down to -90. ZeroUpdate sets a level
 * meter and its converter to run from -60 up to the signal's zero reference, with ticks at -60,
 * -20, 0 and that reference.
 */
using System.Windows.Controls;
using NorroVia.Converters;
using System.Windows.Media;
using NorroVia.UserControls;
using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    public class ViewUtil
    {

        public static void CreateSliderTickbar(Control slider)
        {
            // ApplyTemplate builds the template parts so that FindName can locate the tick bar; a
            // template without a part named BottomTick leaves the slider unchanged.
            slider.ApplyTemplate();
            CustomTickBar itb = (CustomTickBar)slider.Template.FindName("BottomTick", slider);
            if (itb != null)
            {
                itb.Ticks = new DoubleCollection();
                itb.Ticks.Add(10);
                itb.Ticks.Add(5);
                itb.Ticks.Add(0);
                itb.Ticks.Add(-5);
                itb.Ticks.Add(-10);
                itb.Ticks.Add(-20);
                itb.Ticks.Add(-30);
                itb.Ticks.Add(-40);
                itb.Ticks.Add(-60);
                itb.Ticks.Add(-90);
            }
        }

        public static void ZeroUpdate(SynopticObjectViewModel vm, UserControl view, ProgressBar rmsVumeter)
        {
            
            // A null view model leaves the meter and the converter unchanged.
            if (vm != null)
            {
                var zero = vm.Signal.Zero;
                // FindResource throws if neither the view nor its ancestors define a
                // vumeterConverter resource.
                VumeterSignalConverter c = (VumeterSignalConverter)view.FindResource("vumeterConverter");
                c.max = zero;
                c.min = -60;

                rmsVumeter.Minimum = -60;
                rmsVumeter.ApplyTemplate();
                CustomTickBar t = (CustomTickBar)rmsVumeter.Template.FindName("RightTick", rmsVumeter);
                if (t != null)
                {
                    t.Ticks = new DoubleCollection();
                    t.Ticks.Add(-60);
                    t.Ticks.Add(-20);
                    t.Ticks.Add(0);
                    t.Ticks.Add(zero);
                }
                
            }
        }
    }
}

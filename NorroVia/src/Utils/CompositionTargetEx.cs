using System;
using System.Windows.Media;

namespace NorroVia.Utils
{
    /// <summary>
    /// CompositionTarget.Rendering raised once per rendered frame: Rendering may fire several times
    /// for one frame, FrameUpdating only when the rendering time moves on.
    /// </summary>
    public static class CompositionTargetEx
    {
        private static TimeSpan lastRenderingTime;
        private static event EventHandler<RenderingEventArgs> frameUpdating;

        public static event EventHandler<RenderingEventArgs> FrameUpdating
        {
            add
            {
                if (frameUpdating == null)
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                frameUpdating += value;
            }
            remove
            {
                frameUpdating -= value;
                if (frameUpdating == null)
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }

        private static void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            RenderingEventArgs args = (RenderingEventArgs)e;
            if (args.RenderingTime == lastRenderingTime)
                return;
            lastRenderingTime = args.RenderingTime;
            frameUpdating(sender, args);
        }
    }
}

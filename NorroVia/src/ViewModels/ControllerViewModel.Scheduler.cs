using System.Windows;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    public partial class ControllerViewModel
    {
        /// <summary>
        /// One step of the command scheduler. The scheduler is MainTask: each pass applies the
        /// pending state and does that state's work over CommandQueue and Network. Callers set the
        /// state and then step, so a step makes sure the loop runs and carries the state out on its
        /// next pass; from a reply callback, which runs inside the loop, it only keeps the loop
        /// going. subnetId is the line the caller was on; the loop keeps its own line for the
        /// status poll, so it is only logged.
        /// </summary>
        public void SchedulerStep(byte subnetId)
        {
            lock (stepLock)
            {
                ((App)Application.Current).Log.Log("(" + (ID + 1).ToString() + ") scheduler step, line " + (subnetId + 1).ToString() + ", state " + State.ToString(), KindStringPair.EKind.DEBUG);
                // mainRunning is set before the task starts, so a second step does not start a
                // second loop.
                if (!mainRunning)
                    ThreadStart();
            }
        }
    }
}

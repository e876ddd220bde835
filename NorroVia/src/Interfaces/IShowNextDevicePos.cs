using System;

namespace NorroVia.Interfaces
{
    /// <summary>
    /// The main window: shows where the next device will be placed and fits the synoptic in view.
    /// </summary>
    public interface IShowNextDevicePos
    {
        void UpdateNextDevicePos(byte prevCid, byte prevLine, byte CurrentControllerID, byte CurrentLine);

        void ZoomFit();
    }
}

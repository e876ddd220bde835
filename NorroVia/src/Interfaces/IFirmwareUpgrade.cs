using System;
using NorroVia.Utils;

namespace NorroVia.Interfaces
{
    /// <summary>
    /// A target of a firmware upgrade: takes the packets of a FirmwareUpgradeManager and counts them out.
    /// </summary>
    public interface IFirmwareUpgrade
    {
        int FirmwareUpgradeTotPackets { get; }

        int FirmwareUpgradeSentPackets { get; }

        void FirmwareUpgradeInit();

        void FirmwareUpgradePrepare(FirmwareUpgradeManager mng);
    }
}

/*
 * Decodes a status packet from the device into this speaker view model's properties. The first
 * byte picks the layout, and a 4-byte signal block follows that sets the PSU-on flag. Id 0 carries
 * packed status and mute bits for the three bands. Id 1 carries, in order, a block per band with
 * its power and temperature, then presets, PSU temperature, firmware and DSP revisions and fault
 * flags. Changed values raise property notifications, and onSetStatusEvent runs after every
 * packet, whatever its id.
 */
using System;

using NorroVia;
using NorroVia.ViewModels;
using NorroVia.Models;

using DBModels.Models;
using DBModels.Utils;

namespace DBModels.ViewModels
{
    class DVAT8ViewModel : DorroFenSynopticObjectViewModel
    {
        public DVAT8ViewModel(DorroFenSynopticObjectModel mdl) : 
            base(mdl)
        {
        }
        /// <summary>
        /// Id 0 reads 7 bytes and id 1 reads 30 (1 id + 4 signal + 3 × 6 per band + 7 trailing), so
        /// a shorter array fails on its byte reads; any other id only updates the PSU flag.
        /// </summary>
        public override void SetStatus(byte[] data)
        {
            int index = 0;
            byte chs;
            byte id = data[index++];
            byte status;
            bool _status;

            // Taken once per packet and compared with ignoreHPFPresetTime and ignorePresetTime, so
            // presets reported before those times are not applied.
            DateTime dt = DateTime.Now;

            Signal.FromBuffer(data, index);
            index += 4;
            // A signal status of 0 counts as power on; any other value means off.
            _status = (Signal.Status == 0) ? true : false;
            if (psuOn != _status)
            {
                psuOn = _status;
                OnPropertyChanged("PsuOn");
            }

            switch (id)
            {
                case 0:
                    //woofer
                    status = data[index++];
                    // Bits 7–5 hold woofer status, bit 4 woofer mute, bits 3–1 midrange status and
                    // bit 0 midrange mute: 0xB1 gives woofer 5 muted and midrange 0 muted.
                    Woofer.Status = (byte)((status & 0xE0) >> 5);
                    Woofer.Mute = ((status & 0x10) == 0x10) ? true : false;
                    Midrange.Status = (byte)((status & 0xE) >> 1);
                    Midrange.Mute = ((status & 0x1) == 0x1) ? true : false;
                     // driver
                    status = data[index++];
                    Driver.Status = (byte)((status & 0xE0) >> 5);
                    Driver.Mute = ((status & 0x10) == 0x10) ? true : false;

                    break;
                case 1:
                    //woofer
                    Woofer.FromBuffer(data, index);
                    index += 4;
  
                    chs = data[index++];
                    // Power is sent in units of 4, so byte 50 becomes 200; temperatures carry an
                    // offset of 40, so byte 65 becomes 25 and byte 0 becomes -40.
                    LFPower = (UInt16)(chs * 4);
                    chs = data[index++];
                    LFTemperature = (Int16)(chs - 40);
                    // midrange
                    Midrange.FromBuffer(data, index);
                    index += 4;

                    chs = data[index++];
                    MFPower = (UInt16)(chs * 4);
                    chs = data[index++];
                    MFTemperature = (Int16)(chs - 40);
                    // driver
                    Driver.FromBuffer(data, index);
                    index += 4;

                    chs = data[index++];
                    HFPower = (UInt16)(chs * 4);
                    chs = data[index++];
                    HFTemperature = (Int16)(chs - 40);
                    //prefinal HPF preset
                    chs = data[index++];

                    chs = data[index++];
                    byte _hpfPreset = (byte)((chs & 0xF0)>>4);
                    // Compares against the HPFPreset property but writes the model directly, so
                    // both notifications are raised here by hand.
                    if ((dt > ignoreHPFPresetTime) && (_hpfPreset != HPFPreset))
                    {
                        mdl.HPFPreset = _hpfPreset;
                        OnPropertyChanged("HPFPreset");
                        OnPropertyChanged("HPFPresetInt");
                    }

                    chs = data[index++];
                    byte _preset = (byte)((chs & 0xF0) >> 4);
                    if((dt > ignorePresetTime) && (_preset != Preset))
                    {
                        mdl.Preset = _preset;
                        OnPropertyChanged("Preset");
                        OnPropertyChanged("PresetInt");
                    }
                    // PSU temperature straddles two bytes: the low nibble of the preset byte is
                    // its high half and the high nibble of the next byte its low half, e.g. 0x?4
                    // then 0x1? gives 0x41 = 65, stored as 25.
                    byte psuTemp = (byte)((chs & 0x0F) << 4);
                    chs = data[index++];
                    psuTemp |= (byte)((chs & 0xF0)>>4);
                    PsuTemperature = (Int16)(psuTemp-40);

                    // Firmware revision is 12 bits: the low nibble of the byte just read plus the
                    // whole next byte, e.g. 0x?2 then 0x0A gives 0x20A = 522.
                    UInt16 fw = (UInt16)(((chs & 0x0F)<<8));
                    chs = data[index++];
                    fw |= (chs);
                    if (FwRev != fw) FwRev = fw;

                    chs = data[index++];
                    // DSP revision is 12 bits: a whole byte shifted up 4 plus the high nibble of
                    // the next; that next byte's low nibble holds the flags, bit 3 for main PSU
                    // fault and bit 2 for DSP fault (0x12, 0x3C gives revision 0x123 with both
                    // faults set).
                    UInt16 dspRevision = (UInt16)(chs << 4);
                    chs = data[index++];
                    dspRevision |=(UInt16)((chs & 0xF0) >> 4);
                    if (dspRev != dspRevision)
                    {
                        dspRev = dspRevision;
                        OnPropertyChanged("DspRev");
                    }
                    MainPsuFault = ((chs & 0x08) == 0x08) ? true : false;
                    DspFault = ((chs & 0x04) == 0x04) ? true : false;

                    break;
            }

            // Runs for every id, including ids with no case.
            onSetStatusEvent();
        }

    }
}

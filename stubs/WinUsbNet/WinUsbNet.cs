// Stand-in for the WinUSB library (WinUsbManager, UsbDevice, PipeStream) and for the USB router it reaches.
// No device is attached here: the device list is empty and DeviceChange never fires.
using System;
using System.Collections.Generic;
using System.IO;

namespace WinUsbNet
{
    public class DeviceChangeEventArgs : EventArgs
    {
        public bool IsAttach { get; set; }
        public UsbDevice UsbDevice { get; set; }
    }

    public class WinUsbManager : IDisposable
    {
        public WinUsbManager(Guid interfaceGuid)
        {
        }

        /// <summary>The devices of the interface GUID that are attached: none.</summary>
        public List<UsbDevice> UsbDevices { get; } = new List<UsbDevice>();

        public event EventHandler<DeviceChangeEventArgs> DeviceChange;

        public void Dispose()
        {
        }
    }

    public class UsbDevice
    {
        public string DeviceName { get; set; } = "";

        public bool IsOpen { get; private set; }

        public List<PipeStream> PipeStreams { get; } = new List<PipeStream>();

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    /// <summary>One endpoint of a device: reads from an IN pipe, writes to an OUT pipe.</summary>
    public class PipeStream : Stream
    {
        readonly bool canRead;

        public PipeStream(bool canRead)
        {
            this.canRead = canRead;
        }

        public override bool CanRead { get { return canRead; } }
        public override bool CanWrite { get { return !canRead; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>Cancels pending transfers.</summary>
        public void Abort()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Drives a firmware update of the device at router address 1 over the application's USB command
 * queue and exposes its progress for binding. LoadCommand lets the user pick an .rdu file; its
 * header is checked and published, a reader is left positioned at the payload, and Init queues an
 * erase command and switches the application into router-upgrade state. Code outside this class
 * then calls Start to announce the packet count, Continue to stream the payload in 255-byte
 * packets and close the file, and Restart to resend the start command a limited number of times.
 * The open BinaryReader is the state shared between these steps and is released only by Stop.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Input;
using System.Reflection;
using Microsoft.Win32;
using NorroVia.ViewModels;
using NorroVia.Commands;
using NorroVia.Models;
using System.Windows;

namespace NorroVia.Utils
{
    public class RouterFirmwareUpgrade : ViewModelBase
    {
        /// <summary>
        /// Restart gives up on its tenth call after Init.
        /// </summary>
        private const int RESTART_RETRY = 10;

        private DelegateCommand loadCommand;

        public ICommand LoadCommand
        {
            get
            {
                if (loadCommand == null)
                    loadCommand = new DelegateCommand(Load2);
                return loadCommand;
            }
        }

        private bool loadEnable;

        /// <summary>
        /// Payload size in bytes, set by Open or Open2; Start derives the packet count from it.
        /// </summary>
        private int bytesToRead = 0;
        private BinaryReader reading_stream;
        private int firmwareUpgradeSentPackets = 0;
        /// <summary>
        /// Running count of payload bytes read by Update, reset to zero on each open.
        /// </summary>
        private int num_bytes;

        private byte routerAddress = 0x01;
        private bool done;

        public RouterFirmwareUpgrade()
        {
            LoadEnable = true;
        }

        public byte Brand { get; set; }
        public ushort PCODE { get; set; }
        public string Description { get; set; }
        public byte Revision { get; set; }

        public string RevisionString
        {
            get
            {
                // Revision holds the major number in the high nibble and the minor number in the
                // low nibble, so 0x23 reads "2.3".
                int major = ((Revision & 0xf0) >> 4);
                return major.ToString() + "." + (Revision & 0x0f).ToString();
            }
        }

      
        public bool LoadEnable
        {
            get { return loadEnable; }
            set
            {
                if (loadEnable != value)
                {
                    loadEnable = value;
                    OnPropertyChanged("LoadEnable");
                }
            }
        }

        /// <summary>
        /// Treats the whole .arm file as payload, with no header check, then queues the erase
        /// command; LoadEnable is left unchanged.
        /// </summary>
        private void Load()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "NorroVia Control8 Firmware Upgrade (*.arm) |*.arm";
            string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "FirmwareUpgrade";
            ofd.InitialDirectory = path;
            if (ofd.ShowDialog() == true)
            {
                Open(ofd.FileName); 
                Init();
            }
        }

        private void Load2()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "NorroVia Control8/Control2 Firmware Upgrade (*.rdu) |*.rdu";
            string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "FirmwareUpgrade";
            ofd.InitialDirectory = path;
            if (ofd.ShowDialog() == true)
            {
                LoadEnable = false;
                Open2(ofd.FileName);
                Init();
            }
        }


        /// <summary>
        /// Sends the whole payload and then the stop command; this order is required because Stop
        /// closes the reader that Update reads from.
        /// </summary>
        public void Continue()
        {
            Update();
            Stop();
        }

        private void Open(string file)
        {
            reading_stream = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read));
            bytesToRead = (int)reading_stream.BaseStream.Length;
            num_bytes = 0;
        }

        /// <summary>
        /// Throws before any command is queued if the header is not format 1 or does not carry
        /// brand 0x40 with id 0x07. The header stream is closed once parsing ends, so the file is
        /// opened a second time and seeked to the saved offset.
        /// </summary>
        private void Open2(string file)
        {
            FirmwareUpgradeFile firmwareUpgradeFile = new FirmwareUpgradeFile();
            long position = 0;
            using (FileStream reading_stream1 = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                firmwareUpgradeFile.Open(reading_stream1);
                if (firmwareUpgradeFile.FileFormat != FirmwareUpgradeFile.EFileFormat.FILE_FORMAT_1)
                {
                    throw (new Exception("wrong file format"));
                }
                if (firmwareUpgradeFile.Brand != 0x40 || firmwareUpgradeFile.Id != 0x07)
                {
                    throw (new Exception("wrong brand or id"));
                }
                Brand = firmwareUpgradeFile.Brand;
                PCODE = firmwareUpgradeFile.Id;
                OnPropertyChanged("Brand");
                OnPropertyChanged("PCODE");
                Revision = firmwareUpgradeFile.Rev;
                OnPropertyChanged("Revision");
                OnPropertyChanged("RevisionString");
                Description = firmwareUpgradeFile.Description;
                OnPropertyChanged("Description");
                // The stream position after the header parse marks the first payload byte, so
                // bytesToRead counts only the bytes after the header.
                position = reading_stream1.Position;
                bytesToRead = (int)(reading_stream1.Length - position);
                num_bytes = 0;
            }
 
            reading_stream = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read));
            reading_stream.BaseStream.Position = position;
        }

        private int firmwareUpgradeTotal = 1;
        public int FirmwareUpgradeTotal
        {
            get { return firmwareUpgradeTotal; }
            set
            {
                if (value != firmwareUpgradeTotal)
                {
                    firmwareUpgradeTotal = value;
                    OnPropertyChanged("FirmwareUpgradeTotal");
                }
            }
        }

        public int FirmwareUpgradeSentPackets
        {
            get { return firmwareUpgradeSentPackets; }
            set
            {
                if (value != firmwareUpgradeSentPackets)
                {
                    firmwareUpgradeSentPackets = value;
                    OnPropertyChanged("FirmwareUpgradeSentPackets");
                }
            }
        }

        /// <summary>
        /// Queues the erase command with a fixed four-byte key, laid out by BitConverter in the
        /// host's byte order. It also resets Done and the restart counter so a new attempt starts
        /// fresh.
        /// </summary>
        private void Init()
        {
            PDU pdu = new PDU();
            pdu.address = routerAddress;
            pdu.command = ApplicationModel.CMD_ERASE_UPDATE_TABLE;
            pdu.length = 4;
            UInt32 key = 0xbebaadab;
            byte[] keyBytes = BitConverter.GetBytes(key);
            pdu.data[0] = keyBytes[0];
            pdu.data[1] = keyBytes[1];
            pdu.data[2] = keyBytes[2];
            pdu.data[3] = keyBytes[3];


            CommandModel rcm = new CommandModel(pdu);
            rcm.IsGeneric = true;
            (Application.Current as App).State = ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE;
            (Application.Current as App).UsbCommandQueue.Enqueue(rcm, false, true);
            Done = false;
            restartRetry = 0;
        }

        /// <summary>
        /// Announces the number of 255-byte packets and resets the sent counter shown as progress;
        /// for example, a 1000-byte payload gives ceil(1000/255) = 4.
        /// </summary>
        public void Start()
        {
            PDU pdu = new PDU();
            pdu.address = routerAddress;
            pdu.command = ApplicationModel.CMD_START_UPDATE;
            pdu.length = 4;


            int total_packets = (int)Math.Ceiling(bytesToRead / 255d);
            FirmwareUpgradeTotal = total_packets;
            FirmwareUpgradeSentPackets = 0;
            byte[] totalBytes = BitConverter.GetBytes(total_packets);
            // The count goes out most significant byte first: data[0] takes the last element of
            // BitConverter's output, which on a little-endian host is the highest byte.
            pdu.data[3] = totalBytes[0];
            pdu.data[2] = totalBytes[1];
            pdu.data[1] = totalBytes[2];
            pdu.data[0] = totalBytes[3];

            // The body runs exactly once, so each call queues one start command.
            for (int i = 0; i < 1; i++)
            {
                CommandModel rcm = new CommandModel(pdu);
                rcm.IsGeneric = true;
                (Application.Current as App).UsbCommandQueue.Enqueue(rcm, false, false);
            }
        }

        /// <summary>
        /// Reads from the current reader position to the end in chunks of at most 255 bytes and
        /// queues one data command per chunk, so a 1000-byte payload goes out as 255, 255, 255 and
        /// 235 bytes.
        /// </summary>
        private void Update()
        {
            PDU pdu = new PDU();


            byte[] buf;
            // The remaining length is recomputed from the stream after every read, so the loop
            // ends once ReadBytes has consumed the file.
            long length_left = this.reading_stream.BaseStream.Length - this.reading_stream.BaseStream.Position;
            while (length_left > 0)
            {
                int packet_length = (int)Math.Min(length_left, (long)255);
                buf = this.reading_stream.ReadBytes(packet_length);
                num_bytes += packet_length;
                for (int i = 0; i < packet_length; i++)
                {
                    pdu.data[i] = buf[i];
                }

                pdu.address = routerAddress;
                pdu.command = ApplicationModel.CMD_DATA_UPDATE;
                pdu.length = 255;
                    
                CommandModel rcm = new CommandModel(pdu);
                rcm.IsGeneric = true;
                (Application.Current as App).UsbCommandQueue.Enqueue(rcm, false, false);
                    
                length_left = this.reading_stream.BaseStream.Length - this.reading_stream.BaseStream.Position;
            }
        }

        /// <summary>
        /// Queues the stop command with a retry count of 1 and then closes the reader, so no
        /// further Update can run on this file.
        /// </summary>
        private void Stop()
        {
            PDU pdu = new PDU();
            pdu.address = routerAddress;
            pdu.command = ApplicationModel.CMD_STOP_UPDATE;
            pdu.retry = 1;
            CommandModel rcm = new CommandModel(pdu);
            rcm.IsGeneric = true;
            (Application.Current as App).UsbCommandQueue.Enqueue(rcm, false, false);
            reading_stream.Close();
            reading_stream.Dispose();
        }

        /// <summary>
        /// Init is the only place in this class that writes it, resetting it to false for a new
        /// attempt.
        /// </summary>
        public bool Done 
        {
            get { return done; }
            set
            {
                if (value != done)
                {
                    done = value;
                    OnPropertyChanged("Done");
                }
            }
        }

        private int restartRetry;
        /// <summary>
        /// Counts attempts since Init: calls one to nine resend the start command and return true,
        /// while the tenth returns false without sending anything.
        /// </summary>
        internal bool Restart()
        {
            restartRetry++;
            if (restartRetry == RESTART_RETRY)
            {
                return false;
            }
           
            Start();
            return true;
        }

    
    }
}

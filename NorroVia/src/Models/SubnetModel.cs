/*
 * Runs a request/reply link to one controller over RS-232, USB pipes or TCP. Each request becomes
 * a frame (address, length, command high byte first, data, CRC-16), which is byte-stuffed between
 * 02 02 and 02 03 markers. Callers drive OpenSession repeatedly: in READY it sends and moves to
 * WAIT, and in WAIT it waits on rcvMsgReady, checks the reply's command and address, retries on
 * timeout and reports through App.CommMessageAdd. Reply bytes come from a separate reader into a
 * shared decoder that fills rxFrame, sets RxLock and signals rcvMsgReady; receiveFrame then
 * consumes the frame and clears RxLock.
 */
namespace NorroVia.Models {
	using System;
	using System.Windows;
	using System.ComponentModel;
	using System.Threading;
	using System.Text;
	using WinUsbNet;
	using System.Threading.Tasks;
	using System.Drawing.Drawing2D;
	using System.IO.Ports;
	using System.Net.Sockets;
	using NorroVia.Utils;
	using System.Windows.Controls;
	using Ionic.Zip;

	public class SubnetModel : INotifyPropertyChanged {
		/// <summary>
		/// Static, so shared by every instance; used only around clearing usbError in OpenSession.
		/// </summary>
		private static object lockObject = new object();
		/// <summary>
		/// Guards only the rxLock flag, which the reader thread sets and the session thread clears.
		/// </summary>
		private object thisRxLock = new object();
		private object thisLock = new object();
		public enum ECommunicationState { READY, WAIT }
		public enum EConnectionKind { CON_NONE, CON_RS232, CON_USB, CON_TCP, CON_MIXED };
		public EConnectionKind connectionKind;
        private enum ESessionStatus { OPEN, CLOSE, BUSY };
        /// <summary>
        /// RESET waits for the first 02, STXSTUFFING for the second 02 of the start marker,
        /// STXRECEIVED collects frame bytes, and STUFFINF0x02 decides what a 02 inside the frame
        /// means.
        /// </summary>
        private enum EDecodingState { RESET, STXSTUFFING, STXRECEIVED, STUFFINF0x02 };
		/// <summary>
		/// IDLE is normal; BLOCK lasts while a failed USB write is being handled, READY follows it.
		/// OpenSession returns -2 in both non-idle states and turns READY back into IDLE.
		/// </summary>
		private enum EUSBError { IDLE, BLOCK, READY };
		private EUSBError usbError = EUSBError.IDLE;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public const int LENGTH_DATA = 255;
		private SerialPort _serialPort = null;
		private int usbErrorCount = 0;
		private byte []	rxFrame;
		/// <summary>
		/// 4 header bytes + up to 255 data bytes + 2 CRC bytes = 261, so 271 leaves slack.
		/// </summary>
		private const int LENGTH_FRAME = LENGTH_DATA + 16;
		private int rxId;
		private byte []	txFrame;
		private int txId;
		private byte [] txPacket;
		/// <summary>
		/// Worst case is a 261-byte frame made only of 02 bytes: stuffing doubles it to 522, plus 4
		/// marker bytes = 526, which fits in 542.
		/// </summary>
		private const int LENGTH_PACKET = 2 * (LENGTH_FRAME);
		public NorroVia.ViewModels.ControllerViewModel ControllerVM { get; set; }
        /// <summary>
        /// True while a complete, unread frame sits in rxFrame; the decoders ignore input until
        /// receiveFrame clears it.
        /// </summary>
        private bool rxLock;
		private PipeStream		writePipe;
		private PipeStream		readPipe;
		private uint			timeOut;
		private EDecodingState	_decodingState;
		private ECommunicationState communicationState;
		private ESessionStatus sessionStatus;
		public SerialPort _SerialPort {
			get {
				return this._serialPort;
			}
		}
		public DateTime TcpKeepAliveTimer { get; set; }
		private bool RxLock {
			get { lock (this.thisRxLock) { return this.rxLock; } }
			set { lock (this.thisRxLock) { this.rxLock = value; } }
		}
		public ECommunicationState CommunicationState {
			get { return this.communicationState; }
			set { this.communicationState = value; }
		}
		public int RegistrationState { get; set; }
		public int RegistrationCompleted { get; set; }
		public int RegistrationError { get; set; }
		private byte slaveNum;
		public byte SlaveNum {
			get { return this.slaveNum; }
			set {
				if (this.slaveNum != value) {
					this.slaveNum = value;
					this.OnPropertyChanged("SlaveNum");
				}
			}
		}
		private void OpenCommLog()
		{
			if (Application.Current.Dispatcher.CheckAccess()) {
				(Application.Current as App).svm.CommLogOpen();
			}
			else {
				// Re-enters this method on the UI thread; the caller does not wait for the log to
				// open.
				Application.Current.Dispatcher.BeginInvoke (new Action (delegate { this.OpenCommLog(); }));
			}
		}
		private bool errorNotifyRequest;
		public bool ErrorNotifyRequest {
			get { return this.errorNotifyRequest; }
			set {
				if (this.errorNotifyRequest != value) {
					this.errorNotifyRequest = value;
					this.OnPropertyChanged("ErrorNotifyRequest");
				}
				// Runs on every assignment of true, even an unchanged one, so each failure with
				// logging enabled reopens the comm log.
				if (this.errorNotifyRequest) {
					this.OpenCommLog();
				}
			}
		}
		public byte SlaveID { get; set; }
		public int CommunicationCounter { get; set; }
		public int CommunicationAcknowledge { get; set; }
		private int SendTimeout { get; set; }
		public int SendTime { get; set; }
		private bool usingRouter;
		private DateTime deadline;
		private int timeoutError;
		private ESessionStatus sessionStatusBackup;
		/// <summary>
		/// Returns decoder and session to their idle states; the constructors call it, and
		/// OpenRS232 calls it again each time the port opens.
		/// </summary>
		private void Init() {
			this.rxId = 0;
			this.RxLock = false;
			this._decodingState = EDecodingState.RESET;
			this.sessionStatus = ESessionStatus.CLOSE;
			this.communicationState = ECommunicationState.READY;
			this.SendTimeout = 0;
			this.txId = 0;
			this.RegistrationState = 0;
		}
		/// <summary>
		/// Auto-reset: the decoder sets it when a frame ends and CloseRS232 sets it to wake a
		/// waiting session; each WaitOne consumes one signal.
		/// </summary>
		AutoResetEvent rcvMsgReady = new AutoResetEvent (false);
		WinUsbManagerModel usbManager;
		public SubnetModel (PipeStream _read, PipeStream _write, uint _timeOut, NorroVia.ViewModels.ControllerViewModel cvm, WinUsbManagerModel _usbManager) {
			this.usbManager = _usbManager;
			this.ControllerVM = cvm;
			this.readPipe = _read;
			this.writePipe = _write;
			this.timeOut = _timeOut;
			this.rxFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txPacket = new byte[SubnetModel.LENGTH_PACKET];
			this.connectionKind = EConnectionKind.CON_USB;
			this.usingRouter = true;
			this.Init();
		}
		/// <summary>
		/// The argument is not read; the kind is always CON_TCP, and neither pipes nor ControllerVM
		/// are set here.
		/// </summary>
		public SubnetModel (EConnectionKind con) {
			this.rxFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txPacket = new byte[SubnetModel.LENGTH_PACKET];
			this.connectionKind = EConnectionKind.CON_TCP;
			this.usingRouter = true;
			this.Init();
		}
		public SubnetModel (EConnectionKind con, NorroVia.ViewModels.ControllerViewModel cvm) {
			this.rxFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txPacket = new byte[SubnetModel.LENGTH_PACKET];
			this.connectionKind = EConnectionKind.CON_TCP;
			this.ControllerVM = cvm;
			this.usingRouter = true;
			this.Init();
		}
		/// <summary>
		/// usingRouter stays false here, so replies on RS-232 go through the direct address checks
		/// in OpenSession. The integer settings are cast straight to the SerialPort enums, saved,
		/// and OpenRS232 then opens the port and starts the reader task.
		/// </summary>
		public SubnetModel (EConnectionKind eConnectionKind, string p, int BaudRate, int Parity, int DataBits, int StopBits,
			int Handshake, NorroVia.ViewModels.ControllerViewModel _cvm) {
			this.connectionKind = EConnectionKind.CON_RS232;
			this.ControllerVM = _cvm;
			this._serialPort = new SerialPort();
			this.rxFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txFrame = new byte[SubnetModel.LENGTH_FRAME];
			this.txPacket = new byte[SubnetModel.LENGTH_PACKET];
			this._serialPort.PortName = p;
			this._serialPort.BaudRate = BaudRate;
			this._serialPort.Parity = (System.IO.Ports.Parity) Parity;
			this._serialPort.DataBits = DataBits;
			this._serialPort.StopBits = (System.IO.Ports.StopBits) StopBits;
			this._serialPort.Handshake = (System.IO.Ports.Handshake) Handshake;
			this._serialPort.ReadTimeout = (int) NorroVia.Properties.Settings.Default ["RS232ReadTimeout"];
			this._serialPort.WriteTimeout = (int) NorroVia.Properties.Settings.Default ["RS232WriteTimeout"];
			NorroVia.Properties.Settings.Default ["PortName"] = p;
			NorroVia.Properties.Settings.Default ["BaudRate"] = BaudRate;
			NorroVia.Properties.Settings.Default ["Parity"] = Parity;
			NorroVia.Properties.Settings.Default ["DataBits"] = DataBits;
			NorroVia.Properties.Settings.Default ["StopBits"] = StopBits;
			NorroVia.Properties.Settings.Default ["Handshake"] = Handshake;
			NorroVia.Properties.Settings.Default.Save();
			if (this.OpenRS232()) {
				NorroVia.Properties.Settings.Default ["PortName"] = p;
				NorroVia.Properties.Settings.Default ["BaudRate"] = BaudRate;
				NorroVia.Properties.Settings.Default ["Parity"] = Parity;
				NorroVia.Properties.Settings.Default ["DataBits"] = DataBits;
				NorroVia.Properties.Settings.Default ["StopBits"] = StopBits;
				NorroVia.Properties.Settings.Default ["Handshake"] = Handshake;
				NorroVia.Properties.Settings.Default.Save();
			}
		}
		byte busyCount;
		/// <summary>
		/// Test-and-set under thisLock, so only one caller can take the channel; returns true only
		/// when the session was CLOSE.
		/// </summary>
		public bool GetBusy() {	//	prova ad acquisire il controllo del canale (for change)
			lock (this.thisLock) {
				if (!this.IsBusy()) {
					this.SetBusy();
					return true;
				}
			}
			return false;
		}
		public bool IsBusy() {
			return (this.sessionStatus != ESessionStatus.CLOSE);
		}
		/// <summary>
		/// busyCount stays 0 or 1, so a second SetBusy does not overwrite the saved status; SetFree
		/// restores it only when the channel is held.
		/// </summary>
		public void SetBusy() {
			if (this.busyCount == 0) {
				this.sessionStatusBackup = this.sessionStatus;
				this.sessionStatus = ESessionStatus.BUSY;
				this.busyCount++;
			}
		}
		public void SetFree() {
			if (this.busyCount == 1) {
				this.sessionStatus = this.sessionStatusBackup;
				this.busyCount = 0;
			}
		}
		private byte packetId;
		private bool rs232error = false;
		private int serialportdebug;
		private bool usbRead;
		private bool resetRequest;
		/// <summary>
		/// Returns 1 when a matching reply arrived, 0 while still pending (call again with the same
		/// PDUs), -1 on abort or failure, -2 while busy or after a USB error, -3 once after Reset,
		/// and -4 when the send throws.
		/// </summary>
		public int OpenSession (PDU sendPDU, PDU receivePDU) {
			if (this.ControllerVM.AbortRequested) {
				(Application.Current as App).Log.Log ("(" + (this.ControllerVM.ID + 1) + ") opensession abort reached", KindStringPair.EKind.DEBUG);
				this.communicationState = ECommunicationState.READY;
				this.sessionStatus = ESessionStatus.CLOSE;
				this.ControllerVM.CommandQueue.Clear();
				(Application.Current as App).Log.Log ("(" + (this.ControllerVM.ID + 1) + ") queue: " + this.ControllerVM.CommandQueue.Count.ToString(), KindStringPair.EKind.DEBUG);
				return -1;
			}
			// Set by Reset and consumed here, so only one call reports -3.
			if (this.resetRequest) {
				this.resetRequest = false;
				return -3;
			}
			if (this.connectionKind == EConnectionKind.CON_RS232 && this.rs232error) {
				(Application.Current as App).Log.Log ("(" + (this.ControllerVM.ID + 1) + ") opensession with closed rs232", KindStringPair.EKind.DEBUG);
				this.communicationState = ECommunicationState.READY;
				this.sessionStatus = ESessionStatus.CLOSE;
				return -1;
			}
			switch (this.usbError) {
			case EUSBError.BLOCK:
				this.communicationState = ECommunicationState.READY;
				return -2;
			case EUSBError.READY:
				lock (lockObject) {
					this.usbError = EUSBError.IDLE;
				}
				this.communicationState = ECommunicationState.READY;
				return -2;
			}
			if (this.sessionStatus == ESessionStatus.BUSY) {
				return -2;
			}
			if (this.communicationState == ECommunicationState.READY) {
				// The retry counter restarts only for a new session; a resend after a timeout
				// keeps the session OPEN, so timeouts accumulate.
				if (this.sessionStatus == ESessionStatus.CLOSE) {
					this.timeoutError = 0;
				}
				this.sessionStatus = ESessionStatus.OPEN;
				this.SendTimeout = sendPDU.pcSendTimeout;
				if (sendPDU.command == ApplicationModel.HOST_CMD_BRIDGE) {
					// Example: BridgedTimeout 20 gives 2000 ms, so the floor is 2500 ms; a
					// pcSendTimeout of 1000 is raised to 2500, while 3000 is kept.
					int bridgedTimeout = sendPDU.BridgedTimeout * 100;
					if (this.SendTimeout < (bridgedTimeout + 500)) {
						this.SendTimeout = bridgedTimeout + 500;
					}
				}
				this.packetId = sendPDU.address;
				short crc;
				// The deadline starts only after a successful send. SendFrame reports failure only
				// when an RS-232 write throws; USB and TCP always count as sent here.
				if (this.SendFrame (this.packetId, sendPDU.length, sendPDU.command, 
						sendPDU.data, out crc)) {
					this.deadline = DateTime.Now.AddMilliseconds (this.SendTimeout);
					this.communicationState = ECommunicationState.WAIT;
				}
				else {
					return -4;
				}
				return 0;
			}
			else { //CommunicationState.WAIT
				// Waits up to SendTimeout ms whether or not a signal comes, then checks RxLock
				// anyway; an empty wait is not a failure until the deadline below passes.
				this.rcvMsgReady.WaitOne (this.SendTimeout);
				ushort rcvPacketCommand = 0;
				if (this.receiveFrame (ref receivePDU.address, ref receivePDU.length, ref rcvPacketCommand, ref receivePDU.data)) {
					receivePDU.command = rcvPacketCommand;
					this.communicationState = ECommunicationState.READY;
					this.sessionStatus = ESessionStatus.CLOSE;
					if (receivePDU.command == sendPDU.command) {
						// usingRouter is true for the USB and TCP constructors: the reply address
						// must equal the request's. A reply carrying BUSY_ERR is logged as BUSY
						// but still returns 1.
						if (this.usingRouter) {
							if (receivePDU.address == sendPDU.address) {
								if (ApplicationModel.GetError (receivePDU) == ApplicationModel.EErrorCode.BUSY_ERR) {
									(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.BUSY, this.ControllerVM.ID);
								} else if (sendPDU.command != ApplicationModel.setId) {
									(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.OK, this.ControllerVM.ID);
								}
								return 1;
							} else {
								(Application.Current as App).Log.Log ("opensession router rx wrong address", KindStringPair.EKind.DEBUG);
								(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.WRONG_SLAVE, this.ControllerVM.ID);
								return -1;
							}
						} else {
							// Direct path (RS-232): a setId reply comes from the new address held
							// in data[0], and a Reset over RS-232 succeeds without an OK message.
							if (sendPDU.command != ApplicationModel.setId) {
								if (receivePDU.address == sendPDU.address) {
									if (!(this.connectionKind == EConnectionKind.CON_RS232 && sendPDU.command == ApplicationModel.Reset)) {
										(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.OK, this.ControllerVM.ID);
									}
									return 1;
								} else {
									(Application.Current as App).Log.Log ("opensession router rx wrong address", KindStringPair.EKind.DEBUG);
									(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.WRONG_LINE, this.ControllerVM.ID);
								}
							} else {
								if (receivePDU.address == sendPDU.data [0]) {
									(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.OK, this.ControllerVM.ID);
									return 1;
								}
								else {
									(Application.Current as App).Log.Log ("opensession rx wrong address SET_ID", KindStringPair.EKind.DEBUG);
									(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.WRONG_LINE, this.ControllerVM.ID);
								}
							}
						}
						// Reached on an address mismatch; the session is already CLOSE and READY,
						// so the next call starts over.
						return -1;
					}
					else {
						string s = "opensession rx wrong command sent:" + sendPDU.CommandToString() + " - received:" + receivePDU.CommandToString();
						(Application.Current as App).Log.Log (s, KindStringPair.EKind.DEBUG);
						// A reply to another command is dropped. The session keeps waiting with
						// the same deadline, so a later matching reply can still be accepted.
						this.communicationState = ECommunicationState.WAIT;
						this.sessionStatus = ESessionStatus.OPEN;
						(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.WRONG_CMD, this.ControllerVM.ID);
						return 0;
					}
				}
				else if (DateTime.Now > this.deadline) {
					(Application.Current as App).CommMessageAdd (sendPDU, CommCommandModel.EFlags.TIMEOUT, this.ControllerVM.ID);
					// If the TCP keep-alive check fails, timeoutError is preset to retry, so after
					// the increment below the retries are exhausted and -1 comes at once.
					if (this.connectionKind == EConnectionKind.CON_TCP) {
						if (!this.ControllerVM.KeepAliveLowLevel()) {
							this.timeoutError = sendPDU.retry;
						}
					}
					this.communicationState = ECommunicationState.READY;
					(Application.Current as App).Log.Log ("(" + (this.ControllerVM.ID + 1) + ") opensession timeout cmd:" + sendPDU.CommandToString(), KindStringPair.EKind.DEBUG);
					// Example with retry 3: the first two timeouts return 0 with state READY and
					// session OPEN, so the next call resends; the third returns -1 and closes the
					// session.
					this.timeoutError++;
					if (this.timeoutError < sendPDU.retry) {
						(Application.Current as App).Log.Log ("timeout: retry(" + this.timeoutError + ") cmd:" + sendPDU.CommandToString(), KindStringPair.EKind.DEBUG);
						return 0;
					}
					else {
						(Application.Current as App).Log.Log ("timeout (too many retries)", KindStringPair.EKind.DEBUG);
					}
					this.sessionStatus = ESessionStatus.CLOSE;
					if (sendPDU.log)
					{
						this.ErrorNotifyRequest = true;
					}
					return -1;
				}
				return 0;
			}
		}
		/// <summary>
		/// Succeeds only when a whole frame waits. The command is rebuilt high byte first on a
		/// little-endian host, and the CRC over the 4 header bytes plus length data bytes is
		/// compared with the two bytes after them. RxLock is cleared either way, so a frame with a
		/// bad CRC is lost.
		/// </summary>
		private bool receiveFrame (ref byte address, ref byte length, ref ushort command, ref byte []	data)  {
			int index;

			// Makes every reply look missing, so sessions run into their deadlines.
			if ((Application.Current as App).ForceTimeout == true ) {
				return false;
			}
			if (this.RxLock) {
				address = this.rxFrame [0];
				length = this.rxFrame [1];
				byte []	bc = new byte [2];
				bc[1] = this.rxFrame [2];
				bc[0] = this.rxFrame [3];
				command = BitConverter.ToUInt16 (bc, 0);
				index = 0;
				while (index < length) {
					data [index] = this.rxFrame [4 + index];
					index++;
				}
				short crcl = - 1;
				index = 0;
				while (index < 4 + this.rxFrame [1]) {
					crcl = UpdateCRC (crcl, this.rxFrame [index]);
					index++;
				}
				bc[1] = this.rxFrame [4 + this.rxFrame [1]];
				bc[0] = this.rxFrame [5 + this.rxFrame [1]];
				// Overwrites the address and length bytes so the consumed frame's contents are not
				// reused.
				this.rxFrame [0] = 0xDE;
				this.rxFrame [1] = 0;

				// Both values come from sign-extended shorts, so comparing int with short matches
				// the 16-bit patterns.
				int crcr = BitConverter.ToInt16 (bc, 0);
				this.rxFrame [0] = 0xDE;
				this.rxFrame [1] = 0;
				if (crcl == crcr) {
					this.RxLock = false;
					return true;
				}
				else {
					this.RxLock = false;
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Same CRC as receiveFrame and SendFrame, over data[start] to data[start + len - 1].
		/// </summary>
		public static short CrcCalc (byte []	data, int start, int len) {
			short crcl = - 1;
			for (int index = start, to = len + start; index < to; index++) {
				crcl = UpdateCRC (crcl, data [index]);
			}
			return crcl;
		}
		/// <summary>
		/// Example: address 5, length 1, command 0x0102, data {02} gives 05 01 01 02 02 crcHi
		/// crcLo, which is length + 6 bytes. On a little-endian host GetBytes puts the low byte at
		/// [0], so writing [1] first sends the value high byte first.
		/// </summary>
		private bool SendFrame (byte address, byte length, int command, byte []  data, out short _crc) {
			int index;

			this.txFrame [0] = address;
			this.txFrame [1] = length;
			byte []	pr = BitConverter.GetBytes (command);
			this.txFrame [2] = pr [1];
			this.txFrame [3] = pr [0];
			index = 0;
			while (index < length) {
				this.txFrame [4 + index] = data [index];
				index++;
			}
			short crc = - 1;
			index = 0;
			while (index < 4 + this.txFrame [1]) {
				crc = UpdateCRC (crc, this.txFrame [index]);
				index++;
			}
			_crc = crc;
			pr = BitConverter.GetBytes (crc);
			this.txFrame [4 + this.txFrame [1]] = pr [1];
			this.txFrame [5 + this.txFrame [1]] = pr [0];
			switch (connectionKind) {
			case EConnectionKind.CON_RS232:
				try {
						this.RSR232TransmitPacket (this.txFrame);
				} catch {
					return false;
				}

				break;
			case EConnectionKind.CON_USB:
				this.USB_Transmit_Packet (this.txFrame);
				break;
			case EConnectionKind.CON_TCP:
				this.TCPTransmitPacket (this.txFrame);
				break;
			}
			return true;
		}
		/// <summary>
		/// Stops the USB reader loop and sets the flag that makes the next OpenSession return -3
		/// once.
		/// </summary>
		internal void Reset() {
			this.StopUsbRead();
			this.resetRequest = true;
			this.sessionStatus = ESessionStatus.CLOSE;
			this.communicationState = ECommunicationState.READY;
		}
		/// <summary>
		/// In finally, rs232error makes OpenSession return -1 until the port reopens, and
		/// rcvMsgReady wakes any session waiting; ReadRS232 ends once IsOpen turns false.
		/// </summary>
		public void CloseRS232() {
			(Application.Current as App).Log.Log ("closing rs232", KindStringPair.EKind.DEBUG);
			if (this._serialPort != null) {
				try {
					this._serialPort.Close();
				} catch (Exception e) {
					(Application.Current as App).Log.Log ("exception closing rs232 " + e.Message, KindStringPair.EKind.DEBUG);
				} finally {
					(Application.Current as App).Log.Log ("rcvMsgReady.set", KindStringPair.EKind.DEBUG);
					this.rs232error = true;
					this.rcvMsgReady.Set();
				}
			}
		}
		public bool IsRS232Opened() {
			if (this._serialPort == null) {
				return false;
			}
			return this._serialPort.IsOpen;
		}
		/// <summary>
		/// Returns false when the port is already open, and also after a failed open (once the
		/// message box is shown). On success the reader task is registered with App.AddTask2.
		/// </summary>
		public bool OpenRS232() {
			if (this._serialPort.IsOpen) {
				return false;
			}
			try {
				this._serialPort.Open();
				this.rs232error = false;
				this.Init();
				Task	task;

				task = Task.Factory.StartNew (this.ReadRS232, TaskCreationOptions.LongRunning);

				int index = (Application.Current as App).AddTask2 (task);
				(Application.Current as App).Log.Log ("Task index (rs232)" + index, KindStringPair.EKind.DEBUG);
				return true;
			}
			catch (Exception) {
				MessageBox.Show("Impossible open the COM port", (Application.Current as App).svm.AppNameByVersion(), 
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			return false;
		}
		/// <summary>
		/// Example, assuming neither CRC byte is 02: frame 05 01 01 02 02 C1 C2 becomes 02 02 05 01
		/// 01 02 00 02 00 C1 C2 02 03, 13 bytes. Discarding both buffers and clearing RxLock drops
		/// stale replies and any unread frame. Exceptions are rethrown so SendFrame can return
		/// false.
		/// </summary>
		private void RSR232TransmitPacket(byte[] txFrame) {
			int index = 0;
			index = 0;
			while (index < SubnetModel.LENGTH_PACKET) {
				this.txPacket [index] = 0;
				index++;
			}
			this.txId = 0;
			this.txPacket [this.txId] = 2;
			this.txId++;
			this.txPacket [this.txId] = 2;
			this.txId++;
			index = 0;
			while (index < txFrame [1] + 6) {
				this.txPacket [this.txId] = txFrame [index];
				this.txId++;
				if ((txFrame[index]) == 2) {
					this.txPacket [this.txId++] = 0;
				}
				index++;
			}
			this.txPacket [this.txId++] = 2;
			this.txPacket [this.txId++] = 3;
			try {
				this._serialPort.DiscardInBuffer ();
				this._serialPort.DiscardOutBuffer ();
				this.rxId = 0;

				this._serialPort.Write (this.txPacket, 0, this.txId);
				this.RxLock = false;
			}
			catch (Exception ex) {
				this.RxLock = false;
				throw ex;
			}
		}
		/// <summary>
		/// Polls BytesToRead every 10 ms and decodes byte by byte until the port closes or a read
		/// throws. Either way, finally sets the controller state to STOP_1.
		/// </summary>
		public void ReadRS232() {
			byte [] readByte = new byte [1];
			this.serialportdebug++;
			(Application.Current as App).Log.Log ("rs232 thread starting", KindStringPair.EKind.DEBUG);
			try {
				while (this._serialPort.IsOpen) {
					while (this._serialPort.BytesToRead > 0) {
						try {
							this._serialPort.Read (readByte, 0, 1);
						} catch (Exception ex) {
							throw ex;
						}
						this.RSR232ReceivePacket (readByte [0]);
					}
					Thread.Sleep (10);
				}
				(Application.Current as App).Log.Log ("rs232 thread quitting", KindStringPair.EKind.DEBUG);
				this.serialportdebug--;
			}
			catch (Exception eg) {
				this.serialportdebug--;
				(Application.Current as App).Log.Log ("rs232 thread quitting ex " + eg.Message, KindStringPair.EKind.DEBUG);
			}
			finally {
				if (this.ControllerVM != null) {
					this.ControllerVM.State = NorroVia.ViewModels.ControllerViewModel.EState.STOP_1;
				}
			}
		}
		/// <summary>
		/// While a frame is still unread, the serial input buffer is discarded and the decoder
		/// reset, so replies that arrive before receiveFrame runs are lost.
		/// </summary>
		private void RSR232ReceivePacket(byte _b) {
			if (this.RxLock == false) {
				switch (this._decodingState) {
				// rxId is rewound at each start marker, so every frame lands at index 0.
				case EDecodingState.RESET:
					if (_b == 2) {
						this._decodingState = EDecodingState.STXSTUFFING;
					}
					break;
				case EDecodingState.STXSTUFFING:
					if (_b == 2) {
						this._decodingState = EDecodingState.STXRECEIVED;
						this.rxId = 0;
					}
					else {
						this._decodingState = EDecodingState.RESET;
					}
					break;
				// Bytes beyond LENGTH_FRAME are dropped, but the frame still ends normally at 02
				// 03.
				case EDecodingState.STXRECEIVED:
					if (_b == 2) {
						this._decodingState = EDecodingState.STUFFINF0x02;
					}
					else{
						if (this.rxId < SubnetModel.LENGTH_FRAME) {
							this.rxFrame [this.rxId++] = _b;
						}
					}
					break;
				// After a 02 inside a frame: 03 ends the frame and wakes the session, 00 stores a
				// literal 02, 02 is a new start marker restarting at index 0, and any other byte
				// abandons the frame.
				case EDecodingState.STUFFINF0x02:
					switch (_b) {
					case 3:
						this._decodingState = EDecodingState.RESET;
						this.RxLock = true;
						this.rcvMsgReady.Set();
						break;
					case 0:
						this._decodingState = EDecodingState.STXRECEIVED;
						if (this.rxId < SubnetModel.LENGTH_FRAME) {
							this.rxFrame [this.rxId++] = 2;
						}
						break;
					case 2:
						this._decodingState = EDecodingState.STXRECEIVED;
						this.rxId = 0;
						break;
					default:
						this._decodingState = EDecodingState.RESET;
						break;
					}
					break;

				default:
					this._decodingState = EDecodingState.RESET;
					break;
				}
			}
			else {
				this._serialPort.DiscardInBuffer();
				this._decodingState = EDecodingState.RESET;
			}
		}
		/// <summary>
		/// Uses the same stuffing as RS-232, written to writePipe. The first write failure sets
		/// BLOCK, counts it, resets the device for failures 1 to 9, then sets READY so OpenSession
		/// reports -2 once. A failure while not IDLE only shows a message.
		/// </summary>
		private void USB_Transmit_Packet(byte[] txFrame) {
			int index = 0;
			index = 0;
			while (index < SubnetModel.LENGTH_PACKET) {
				this.txPacket [index] = 0;
				index++;
			}
			this.txId = 0;
			this.txPacket [this.txId] = 2;
			this.txId++;
			this.txPacket [this.txId] = 2;
			this.txId++;
			index = 0;
			while (index < txFrame [1] + 6) {
				this.txPacket [this.txId] = txFrame [index];
				this.txId++;
				if ((txFrame[index]) == 2) {
					this.txPacket [this.txId++] = 0;
				}
				index++;
			}
			this.txPacket [this.txId++] = 2;
			this.txPacket [this.txId++] = 3;
			this.rxId = 0;
			short sizer = (short) this.txId;
			int time = Environment.TickCount;
			int spinCount = 0;
			while (Environment.TickCount < time) {
				spinCount++;
			}
            try {
				this.writePipe.Write (this.txPacket, 0, sizer);
			} catch (Exception ex) {
				if (this.usbError == EUSBError.IDLE)
				{
					this.usbError = EUSBError.BLOCK;
					this.usbErrorCount++;
					string report = this.usbErrorCount + ": errore usb pipe write: " + ex.Message;
					(Application.Current as App).Message(report);
					if (this.usbErrorCount < 10) {
						this.usbManager.ResetDevice ();
					}

					this.usbError = EUSBError.READY;
				}
				else {
					(Application.Current as App).Message ("generic usb exception");
				}
			}
		}
		/// <summary>
		/// Uses the same stuffing; the keep-alive deadline moves 5 s ahead because a frame is going
		/// out, and sending is left to ControllerVM.SendPacket.
		/// </summary>
		private void TCPTransmitPacket(byte[] txFrame) {
			int index = 0;
			index = 0;
			while (index < SubnetModel.LENGTH_PACKET) {
				this.txPacket [index] = 0;
				index++;
			}
			this.txId = 0;
			this.txPacket [this.txId] = 2;
			this.txId++;
			this.txPacket [this.txId] = 2;
			this.txId++;
			index = 0;
			while (index < txFrame [1] + 6) {
				this.txPacket [this.txId] = txFrame [index];
				this.txId++;
				if ((txFrame[index]) == 2) {
					this.txPacket [this.txId++] = 0;
				}
				index++;
			}
			this.txPacket [this.txId++] = 2;
			this.txPacket [this.txId++] = 3;
			this.rxId = 0;
			uint sizer = (uint) this.txId;
			this.TcpKeepAliveReset();
			ControllerVM.SendPacket(txPacket, sizer);
        }
		internal void TcpKeepAliveReset() {
			this.TcpKeepAliveTimer = DateTime.Now;
			this.TcpKeepAliveTimer = this.TcpKeepAliveTimer.AddSeconds (5);
		}
		/// <summary>
		/// The same decoder as RS-232, fed by WinUsbRead; while RxLock is set it only resets the
		/// decoder, without discarding any buffer.
		/// </summary>
		internal void USB_Receive_Packet(byte _b) {
			if (this.RxLock == false) {
				switch (this._decodingState) {
				case EDecodingState.RESET:
					if (_b == 2) {
						this._decodingState = EDecodingState.STXSTUFFING;
					}
					break;
				case EDecodingState.STXSTUFFING:
					if (_b == 2) {
						this._decodingState = EDecodingState.STXRECEIVED;
						this.rxId = 0;
					}
					else {
						this._decodingState = EDecodingState.RESET;
					}
					break;
				case EDecodingState.STXRECEIVED:
					if (_b == 2) {
						this._decodingState = EDecodingState.STUFFINF0x02;
					}
					else{
						if (this.rxId < SubnetModel.LENGTH_FRAME) {
							this.rxFrame [this.rxId++] = _b;
						}
					}
					break;
				case EDecodingState.STUFFINF0x02:
					switch (_b) {
					case 3:
						this._decodingState = EDecodingState.RESET;
						this.RxLock = true;
						this.rcvMsgReady.Set();
						break;
					case 0:
						this._decodingState = EDecodingState.STXRECEIVED;
						if (this.rxId < SubnetModel.LENGTH_FRAME) {
							this.rxFrame [this.rxId++] = 2;
						}
						break;
					case 2:
						this._decodingState = EDecodingState.STXRECEIVED;
						this.rxId = 0;
						break;
					default:
						this._decodingState = EDecodingState.RESET;
						break;
					}
					break;

				default:
					this._decodingState = EDecodingState.RESET;
					break;
				}
			}
			else {
				this._decodingState = EDecodingState.RESET;
			}
		}
		public void StopUsbRead() {
			this.usbRead = false;
		}
		/// <summary>
		/// A blocking loop on the caller's thread, which throws if the flag is already set. A read
		/// that throws counts as no byte, and -1 sleeps 10 ms. StopUsbRead ends the loop after the
		/// current ReadByte returns.
		/// </summary>
		public void WinUsbRead() {
			if (this.usbRead) {
				throw new Exception("usb read not stopped");
			}
			this.usbRead = true;
			while (this.usbRead) {
				int index = -1;
				try {
					index = this.readPipe.ReadByte ();
				}
				catch {}
				if (index != -1) {
					this.USB_Receive_Packet((byte)index);
				}
				else {
					Thread.Sleep(10);
				}
			}
			if (Application.Current != null) {
				(Application.Current as App).Log.Log ("quit usb reader", KindStringPair.EKind.DEBUG);
			}
		}
		/// <summary>
		/// One byte of a reflected CRC-16 with polynomial 0xA001 (40961), started at -1 (0xFFFF).
		/// Masking with 65535 makes &gt;&gt; a logical shift. Example: state 0xFFFF with byte 0xFF
		/// gives 0xFF00, whose low eight bits are zero, so eight plain shifts yield 0x00FF.
		/// </summary>
		private static short UpdateCRC(short crcState, byte data) {
			crcState = (short) (crcState ^ (data & 0xFF));
			for (int index = 0; index < 8; index++) {
				if ((crcState & 1) == 1) {
					crcState = (short) ((((crcState & 65535) >> 1) ^ 40961));
				}
				else {
					crcState = (short) (((crcState & 65535) >> 1));
				}
			}
			return crcState;
		}
	}
}

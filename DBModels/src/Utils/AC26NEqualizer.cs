/*
 * Turns one equalizer channel's view model into two device commands, a data frame and a descriptor
 * frame, and puts both on the owning controller's command queue. SendEq fills and enqueues the
 * data frame first: channel index, linear gain, delay, then every STANDARD filter. The descriptor
 * frame follows: index, gain, delay, phase flag, then each filter's type, bandwidth, gain and
 * frequency. Crossover filters are left out of both frames. All fields are fixed at construction,
 * and multi-byte values are written in BitConverter's host byte order.
 */
namespace DBModels.Utils {
	using System;
	using System.Windows.Controls;
	using System.Linq;
	using System.IO.Ports;
	using System.Collections.Generic;
	using System.ComponentModel;

	using DBModels.Models;
	using DBModels.ViewModels;
	using NorroVia.Models;
	using NorroVia.Interfaces;

	class AC26NEqualizer : IEqualizer {

		private ushort index;
		private double freq;
		private byte line;
		private byte id;

		private NewEqualizerViewModel eqVm;
		private NorroVia.ViewModels.SynopticObjectViewModel sovm;

		public ushort Index {
			get { return index; }
		}

		public byte Line {
			get { return line; }
		}

		public byte Id {
			get { return id; }
		}

		public NewEqualizerViewModel EqVm {
			get { return eqVm; }
		}

		public NorroVia.ViewModels.SynopticObjectViewModel Sovm {
			get { return sovm; }
		}

		public bool SendEqDisabled { get; set; }

		public double Fs {
			get { return freq; }
		}

		public AC26NEqualizer (ushort index, byte line, byte id, double freq, NewEqualizerViewModel eqVm, NorroVia.ViewModels.SynopticObjectViewModel sovm, bool sendEqDisabled = false) {
			this.index = index;
			this.line = line;
			this.id = id;
			this.freq = freq;
			this.eqVm = eqVm;
			this.sovm = sovm;
			this.SendEqDisabled = sendEqDisabled;
		}

        /// <summary>
        /// Index, line, id, frequency and synoptic object all come from the view model. Its SOVM
        /// must be set, because both sends read sovm.ObjectModel.
        /// </summary>
        public AC26NEqualizer(NewEqualizerViewModel eqVm, bool sendEqDisabled = false)
			: this (eqVm.Index, eqVm.Line, eqVm.Id, eqVm.Freq,eqVm,eqVm.SOVM,sendEqDisabled) {
		}

		/// <summary>
		/// Both commands are only queued here and nothing waits for the device. The descriptor
		/// always lands behind the data frame.
		/// </summary>
		public void SendEq (ref NorroVia.ViewModels.SynopticObjectViewModel.EConfirm safe, List<byte> _arg) {
			//Eq Disabled and Eq Filters:
			this.sendData_12EqFilters (ref safe);
			this.sendDescriptor_12EqFilters ();
		}

		private void sendData_12EqFilters (ref NorroVia.ViewModels.SynopticObjectViewModel.EConfirm safe) {
			NorroVia.PDU pdu = new NorroVia.PDU ();
			int PduCounter = 0;

			// PduCounter ends as the number of bytes written and becomes the command's length
			// byte. A frame longer than 255 bytes would wrap when cast.
			setDataBuffer_12EqFilters (pdu.data, ref PduCounter);

			CommandModel cmd = new CommandModel ();
			cmd.Embed (Line, Id, (byte)PduCounter, (ushort)NewEqualizerModel.SET_12EQ_FILTER_DATA_CMD, pdu.data, pcTimeout: 1600, description: "set peq filter data ", userDataLog: AC26NViewModel.ChannelIndexToString (Index), objName: sovm.ObjectModel.Identity.Description);
			Sovm.GetController ().CommandQueue.Enqueue (cmd);
		}

		private void sendDescriptor_12EqFilters () {
			NorroVia.PDU pdu = new NorroVia.PDU ();
			int PduCounter = 0;

			setDescriptorBuffer_12EqFilter (pdu.data, ref PduCounter);

			CommandModel cmd = new CommandModel ();
			// Queued after the data command, as SendEq requires.
			cmd.Embed (Line, Id, (byte)PduCounter, (ushort)NewEqualizerModel.SET_12EQ_FILTER_DESCRIPTOR_CMD, pdu.data, pcTimeout: 1600, description: "set peq filter desc ", userDataLog: AC26NViewModel.ChannelIndexToString (Index), objName: sovm.ObjectModel.Identity.Description);
			Sovm.GetController ().CommandQueue.Enqueue (cmd);
		}

		private void setDataBuffer_12EqFilters (byte[] data, ref int dataCount) {
			//Eq index
			byte[] index = BitConverter.GetBytes (Index);
			data [dataCount++] = index [0];
			data [dataCount++] = index [1];

			//Gain
			float Gain = Utilities.GetLinearValue ((float)eqVm.Gain);
			if (eqVm.InvertedPhase == true)
				Gain = -Gain;
			byte[] _gain = BitConverter.GetBytes (Gain);
			data [dataCount++] = _gain [0];
			data [dataCount++] = _gain [1];
			data [dataCount++] = _gain [2];
			data [dataCount++] = _gain [3];
			
			//Delay
			byte[] _delay = BitConverter.GetBytes ((uint)eqVm.Delay);
			data [dataCount++] = _delay [0];
			data [dataCount++] = _delay [1];
			data [dataCount++] = _delay [2];
			data [dataCount++] = _delay [3];

			//Eq filters
			foreach (var filter in eqVm.Filters) {
				if (filter.FilterMainType == NewFilterModel.EFilterMainType.STANDARD)
					filter.ToBuffer (data, ref dataCount);
			}
		}

		/// <summary>
		/// Uses the same order and the same STANDARD-only filter selection as the data frame, but
		/// with the view model's descriptor conversions. Each field's width follows its Calc
		/// method's return type, and i ends as the total length.
		/// </summary>
		private void setDescriptorBuffer_12EqFilter (byte[] data, ref int i) {
			//BYTES outgoing

			//Eq 0 index
			byte[] _Index = BitConverter.GetBytes (Index);
			_Index.CopyTo (data, i);
			i += _Index.Length;

			//Eq 0 gain
			byte[] _Gain = BitConverter.GetBytes (eqVm.CalcEqGainAsDescriptor());
			_Gain.CopyTo (data, i);
			i += _Gain.Length;

			//Eq 0 delay
			byte[] _Delay = BitConverter.GetBytes (eqVm.CalcEqDelayAsDescriptor());
			_Delay.CopyTo (data, i);
			i += _Delay.Length;

			//Eq 0 inverted
			byte[] _Inverted = BitConverter.GetBytes (System.Convert.ToInt16(eqVm.InvertedPhase));
			_Inverted.CopyTo (data, i);
			i += _Inverted.Length;
			//________________________________________________________________
			foreach (var filter in eqVm.Filters) {
				if (filter.FilterMainType == NewFilterModel.EFilterMainType.STANDARD) {
					//Eq 0 filter 0 type
					byte[] _FiltType = BitConverter.GetBytes (eqVm.CalcFilterTypeAsDescriptor (filter));
					_FiltType.CopyTo (data, i);
					i += _FiltType.Length;

					//Eq 0 filter 0 bw
					byte[] _FiltBw = BitConverter.GetBytes (eqVm.CalcFilterBwAsDescriptor (filter));
					_FiltBw.CopyTo (data, i);
					i += _FiltBw.Length;

					//Eq 0 filter 0 gain
					byte[] _FiltGain = BitConverter.GetBytes (eqVm.CalcFilterGainAsDescriptor (filter));
					_FiltGain.CopyTo (data, i);
					i += _FiltGain.Length;

					//Eq 0 filter 0 freq
					byte[] _FiltFreq = BitConverter.GetBytes (eqVm.CalcFilterFreqAsDescriptor (filter));
					_FiltFreq.CopyTo (data, i);
					i += _FiltFreq.Length;
				}
			}
		}

		/// <summary>
		/// Reports a connection unconditionally; no link state is checked.
		/// </summary>
		public bool IsConnected () {
			return true;
		}
	}
}

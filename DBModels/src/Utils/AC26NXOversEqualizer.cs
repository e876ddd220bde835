/*
 * Sends crossover settings for one device as per-chain commands. For each chain index it builds a
 * data frame (the index plus each matching filter's own bytes) and a descriptor frame (the index
 * plus each matching filter's type and frequency). Both are queued on the controller. SendEq sends
 * either one chain or every chain found in the filter list; a RefChnIndex of 0 means all.
 */
namespace DBModels.Utils {
	using System;
	using System.Windows.Controls;
	using System.IO.Ports;
	using System.Collections.Generic;
	using System.ComponentModel;

	using DBModels.Models;
	using DBModels.ViewModels;
	using NorroVia.Models;
	using NorroVia.Interfaces;

	class AC26NXOversEqualizer : IEqualizer {

		private double freq;
		private byte line;
		private byte id;

		private XOversEqualizerViewModel xoeqVm;
		private NorroVia.ViewModels.SynopticObjectViewModel sovm;

		public byte Line {
			get { return line; }
		}

		public byte Id {
			get { return id; }
		}

		public XOversEqualizerViewModel XOEqVm {
			get { return xoeqVm; }
		}

		public double Fs {
			get { return freq; }
		}

		public bool SendEqDisabled { get; set; }

		public NorroVia.ViewModels.SynopticObjectViewModel Sovm {
			get { return sovm; }
		}

		/// <summary>
		/// A non-zero value limits SendEq to that single chain. The view-model constructor leaves
		/// it at 0.
		/// </summary>
		public ushort RefChnIndex { get; set; }

		public AC26NXOversEqualizer (byte line, byte id, double freq, XOversEqualizerViewModel xoeqVm, NorroVia.ViewModels.SynopticObjectViewModel sovm, bool sendEqDisabled = false, ushort refChnIndex=0) {
			this.line = line;
			this.id = id;
			this.freq = freq;
			this.xoeqVm = xoeqVm;
			this.sovm = sovm;
			SendEqDisabled = sendEqDisabled;
			RefChnIndex = refChnIndex;
		}

        public AC26NXOversEqualizer(XOversEqualizerViewModel xoeqVm, bool sendEqDisabled = false)
			: this (xoeqVm.Line, xoeqVm.Id, xoeqVm.Freq, xoeqVm, xoeqVm.SOVM, sendEqDisabled, 0) {
		}

		public void SendEq(ref NorroVia.ViewModels.SynopticObjectViewModel.EConfirm safe, List<byte> _arg) {
			// Starts at 0, so the first filter triggers a send unless its own ChnIndex is 0.
			ushort chainIndex = 0;
			if (RefChnIndex == 0) {
				foreach (var filter in this.xoeqVm.Filters) {
					// A send happens whenever ChnIndex differs from the previous filter's.
					// Adjacent pairs (2,2,3,3…7,7 in the default model) therefore give one data
					// and one descriptor command per chain, six of each. A chain index that
					// reappears later in the list is sent again.
					if (filter.ChnIndex != chainIndex) {
						this.sendData_XOverFilters (ref safe, filter.ChnIndex);
						this.sendDescriptor_XOverFilters (filter.ChnIndex);
						chainIndex = filter.ChnIndex;
					}
				}
			}
			else {
				this.sendData_XOverFilters (ref safe, RefChnIndex);
				this.sendDescriptor_XOverFilters (RefChnIndex);
			}
		}

		private void sendData_XOverFilters (ref NorroVia.ViewModels.SynopticObjectViewModel.EConfirm safe, ushort chnIndex) {
			NorroVia.PDU pdu = new NorroVia.PDU ();
			int PduCounter = 0;

			setDataBuffer_XOverFilters (pdu.data, ref PduCounter, chnIndex);

			CommandModel cmd = new CommandModel ();
			cmd.Embed (Line, Id, (byte)PduCounter, (ushort)XOversEqualizerModel.SET_XOVER_FILTER_DATA_CMD, pdu.data, pcTimeout: 1600, description: "set xover filter data ", userDataLog: AC26NViewModel.ChannelIndexToString (chnIndex), objName:sovm.ObjectModel.Identity.Description);
			Sovm.GetController ().CommandQueue.Enqueue (cmd);
		}

		/// <summary>
		/// Layout: two index bytes, then every filter of that chain in list order, e.g. the
		/// high-pass then the low-pass of a default pair.
		/// </summary>
		private void setDataBuffer_XOverFilters (byte[] data, ref int dataIndex, ushort chnIndex) {
			//Eq index
			byte[] _Index = BitConverter.GetBytes (chnIndex);
			data [dataIndex++] = _Index [0]; //USB pos 0
			data [dataIndex++] = _Index [1]; //USB pos 1

			foreach (var filter in xoeqVm.Filters) {
				if (filter.ChnIndex == chnIndex) {
					filter.ToBuffer (data, ref dataIndex);
				}
			}
		}


		/// <summary>
		/// Selects the same filters as the data frame, so both frames describe the same chain. Only
		/// type and frequency are carried per filter, with widths set by the Calc methods' return
		/// types.
		/// </summary>
		private void setDescriptorBuffer_XOverFilter (byte[] data, ref int i, ushort chnIndex) {
			//Eq 0 index
			byte[] _Index = BitConverter.GetBytes (chnIndex);

			_Index.CopyTo (data, i);
			i += _Index.Length;

			//________________________________________________________________
			foreach (var filter in xoeqVm.Filters) {
				if (filter.ChnIndex == chnIndex) {
					byte[] _FiltType = BitConverter.GetBytes (xoeqVm.CalcXOverFilterTypeAsDescriptor (filter));
					_FiltType.CopyTo (data, i);
					i += _FiltType.Length;

					byte[] _FiltFreq = BitConverter.GetBytes (xoeqVm.CalcFilterFreqAsDescriptor (filter));
					_FiltFreq.CopyTo (data, i);
					i += _FiltFreq.Length;
				}
			}
		}

		private void sendDescriptor_XOverFilters (ushort chnIndex) {
			NorroVia.PDU pdu = new NorroVia.PDU ();
			int PduCounter = 0;

			setDescriptorBuffer_XOverFilter (pdu.data, ref PduCounter, chnIndex);

			CommandModel cmd = new CommandModel ();
			// Queued after the data command for the same chain, since SendEq calls the two senders
			// in that order.
			cmd.Embed (Line, Id, (byte)PduCounter, (ushort)XOversEqualizerModel.SET_XOVER_FILTER_DESCRIPTOR_CMD, pdu.data, pcTimeout: 1600, description: "set xover filter desc ", userDataLog: AC26NViewModel.ChannelIndexToString (chnIndex), objName: sovm.ObjectModel.Identity.Description);
			Sovm.GetController ().CommandQueue.Enqueue (cmd);
		}

		public bool IsConnected () {
			return true;
		}
	}
}

/*
 * Static helpers for the views: queuing a factory-default command, building single and multi
 * bindings in code, converting dB to linear gain, and wiring a ProgressBar as an RMS meter.
 * SetInputRmsVumeterBindings builds on the two binding helpers. The bar's Value is a multibinding
 * of SignalRMS and Source, while Maximum and Minimum each bind to Source alone. Each of these
 * bindings carries a threshold string as its converter parameter.
 */
namespace DBModels.Utils {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.IO;
	using System.IO.Ports;
	using System.ComponentModel;
	using System.Windows.Data;

	using NorroVia.Models;
	using DBModels.ViewModels;
	using DBModels.Converters;
	using NorroVia;

	static class Utilities {

		/// <summary>
		/// Sends command 0xF0 with no payload and length 0 to the object's slave line and id. It
		/// goes through the controller that the running App's svm picks by SlaveControllerID.
		/// </summary>
		public static void SendFactoryDefault (NorroVia.ViewModels.SynopticObjectViewModel sovm) {
			//Response to Factory Default
			int cmd = 0xF0;
			CommandModel cmdModel = new CommandModel ();
			cmdModel.Embed (sovm.ObjectModel.SlaveLine, sovm.ObjectModel.SlaveID, (byte)0x0, (ushort)cmd, null, pcTimeout: 1600, description: "set factory default", objName: sovm.ObjectModel.Identity.Description);
			(System.Windows.Application.Current as App).svm.GetController (sovm.ObjectModel.SlaveControllerID).CommandQueue.Enqueue (cmdModel);
		}

		/// <summary>
		/// Each option maps one-to-one onto the Binding. By default the converter is null, the
		/// update trigger and mode are the framework defaults, and validation is off.
		/// </summary>
		public static void SetFrameworkElementBinding (FrameworkElement element, DependencyProperty depProp, object source, string path, IValueConverter conv = null, object convPar = null, UpdateSourceTrigger updSrcTrg = UpdateSourceTrigger.Default, 
			bool valOnExcp = false, bool valOnDtErr = false, BindingMode mode = BindingMode.Default ) {

			Binding b = new Binding ();
			b.Source = source;
			b.Path = new PropertyPath (path);
			b.Converter = conv;
			b.ConverterParameter = convPar;
			b.UpdateSourceTrigger = updSrcTrg;
			b.ValidatesOnExceptions = valOnExcp;
			b.ValidatesOnDataErrors = valOnDtErr;
			b.Mode = mode;
			element.SetBinding (depProp, b);
		}

		public static void SetFrameworkElementMultiBinding (FrameworkElement element, DependencyProperty depProp, Binding[] bnds, IMultiValueConverter conv = null, object convPar = null, UpdateSourceTrigger updSrcTrg = UpdateSourceTrigger.Default, 
			bool valOnExcp = false, bool valOnDtErr = false, BindingMode mode = BindingMode.Default ) {

			MultiBinding mb = new MultiBinding ();
			// Child bindings are added in array order, which is the order the multi-value
			// converter receives their values.
			foreach (var b in bnds) {
				mb.Bindings.Add (b);
			}
			mb.Converter = conv;
			mb.ConverterParameter = convPar;
			mb.UpdateSourceTrigger = updSrcTrg;
			mb.ValidatesOnExceptions = valOnExcp;
			mb.ValidatesOnDataErrors = valOnDtErr;
			mb.Mode = mode;
			element.SetBinding (depProp, mb);
		}

		public static void FillCombo (string[] itemContents, ComboBox srcCombo) {
			srcCombo.ItemsSource = itemContents;
		}

		public static float GetLinearValue (float dBValue) {
			float resVal = 0f;
			// dB to linear amplitude: 0 dB → 1, −20 dB → 0.1, 6 dB ≈ 1.995.
			resVal = (float)(Math.Pow (10, dBValue / 20));
			return resVal;
		}
	
		public static void SetInputRmsVumeterBindings (ProgressBar prgBar, object dataContext, AC26NViewModel.EViewType vT) {

			object param = null;
			RmsSignalVumeterValConverter _conv = new RmsSignalVumeterValConverter ();
			DependencyProperty depProp = ProgressBar.ValueProperty;

			// Parameters are built as strings, e.g. CMP gives "-36,24|-60,0". Any view type other
			// than CMP and EXT leaves param null.
			switch (vT) {
				case AC26NViewModel.EViewType.CMP:
					//Thresholds: level, duration | level, duration
					param = Convert.ToString(-36)+ "," + Convert.ToString (24)
						+ "|" + Convert.ToString(-60) + "," + Convert.ToString (0);
					break;
				case AC26NViewModel.EViewType.EXT:
					//Thresholds: level, duration | level, duration
					param = Convert.ToString(-42)+ "," + Convert.ToString (24)
						+ "|" + Convert.ToString(-66) + "," + Convert.ToString (0);
					break;
				default:
					break;
			}
			#region Value Binding
			Binding bind = new Binding();
			bind.Source = dataContext;
			bind.Path = new PropertyPath ("SignalRMS");
			Binding bind2 = new Binding ();
			bind2.Source = dataContext;
			bind2.Path = new PropertyPath ("Source");
			Binding[] binds = new Binding[] { bind, bind2 };
			// One-way only: the meter shows values and never writes back.
			Utilities.SetFrameworkElementMultiBinding (prgBar, depProp, binds, _conv, param, mode: BindingMode.OneWay);
			#endregion Value Binding

			#region Maximum Binding
			RmsSignalVumeterPropertiesConverter _propConv = new RmsSignalVumeterPropertiesConverter ();
			string sourcePath = "Source";
			depProp = ProgressBar.MaximumProperty;
			// Both view types pass "24,0" for Maximum. Only the Minimum parameter differs between
			// them.
			switch (vT) {
				case AC26NViewModel.EViewType.CMP:
					//OverFlowThresholds (dBFS): max, min
					param = Convert.ToString(24)+ "," + Convert.ToString (0);
					break;
				case AC26NViewModel.EViewType.EXT:
					//OverFlowThresholds (dBFS): max, min
					param = Convert.ToString(24)+ "," + Convert.ToString (0);
					break;
				default:
					break;
			}
			Utilities.SetFrameworkElementBinding (prgBar, depProp, dataContext, sourcePath, _propConv, param, mode: BindingMode.OneWay);
			#endregion Maximum Binding

			#region Minimum Binding
			// param changes only for CMP and EXT. Other view types keep the value from the
			// previous switch, which is null there as well.
			depProp = ProgressBar.MinimumProperty;
			switch (vT) {
				case AC26NViewModel.EViewType.CMP:
					//OverFlowThresholds (dBFS): max, min
					param = Convert.ToString(-36)+ "," + Convert.ToString (-60);
					break;
				case AC26NViewModel.EViewType.EXT:
					//OverFlowThresholds (dBFS): max, min
					param = Convert.ToString(-42)+ "," + Convert.ToString (-66);
					break;
				default:
					break;
			}
			Utilities.SetFrameworkElementBinding (prgBar, depProp, dataContext, sourcePath, _propConv, param, mode: BindingMode.OneWay);
			#endregion Minimum Binding
		}
	}
}

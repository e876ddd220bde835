/*
 * Command-line tool that takes one argument, "remove" or "check", and otherwise prints usage.
 * "remove" calls USBClass.RemoveUSBDevice for three vendor/product ID pairs, passing "jungo" and a
 * label for each. "check" looks up the same three pairs and counts those whose DeviceClass equals
 * "jungo", ignoring case, then prints one summary line.
 */
using System;
using USBClassLibrary;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;


namespace DevList
{
    class Program
    {
        /// <summary>
        /// The older vendor/product pair is handled alongside the two current ones in both
        /// commands.
        /// </summary>
        internal const ushort IXVALIN_VENDOR_ID_OLD = 0xAAAA;
        internal const ushort IXVALIN_PRODUCT_ID_OLD = 0xBBBB;

        internal const ushort IXVALIN_VENDOR_ID = 0x253B;
        internal const ushort IXVALIN_PRODUCT_ID_C8 = 0x0001;
        internal const ushort IXVALIN_PRODUCT_ID_C2 = 0x0002;

        
        static void Main(string[] args)
        {
            if (args.Length == 1)
            {
                if (args[0] == "remove")
                {
                    USBClass.DeviceProperties dev_props = new USBClass.DeviceProperties();

                    // One DeviceProperties instance is passed by ref to all three removals, so
                    // each call receives whatever the previous one left in it.
                    USBClass.RemoveUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C8,  ref dev_props, "jungo", "C8");
                    USBClass.RemoveUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C2, ref dev_props, "jungo", "C2");
                    USBClass.RemoveUSBDevice(IXVALIN_VENDOR_ID_OLD, IXVALIN_PRODUCT_ID_OLD, ref dev_props, "jungo", "Old C8");
                    return;
                }

                if (args[0] == "check")
                {
                    int nCount = 0;
                    USBClass.DeviceProperties dev_props = new USBClass.DeviceProperties();
                    // The same dev_props is reused across the three lookups, and DeviceClass is
                    // only read when the lookup returns true.
                    if (USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C8, ref dev_props, false, false))
                        if (dev_props.DeviceClass != null && dev_props.DeviceClass.ToLower() == "jungo")
                        {
                            nCount++;
                            Console.WriteLine("C8 driver found");
                        }
                    if (USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C2, ref dev_props, false, false))
                        if (dev_props.DeviceClass != null && dev_props.DeviceClass.ToLower() == "jungo")
                        {
                            Console.WriteLine("C2 driver found");
                            nCount++;
                        }

                    if (USBClass.GetUSBDevice(IXVALIN_VENDOR_ID_OLD, IXVALIN_PRODUCT_ID_OLD, ref dev_props, false, false))
                        if (dev_props.DeviceClass != null && dev_props.DeviceClass.ToLower() == "jungo")
                        {
                            nCount++;
                            Console.WriteLine("Old C8 driver found");
                        }

                    // nCount is only compared with zero, so one match or three print the same
                    // advice.
                    if (nCount > 0)
                        Console.WriteLine("Previous usb driver found. Please launch the uninstaller ('DevList remove') or remove it manually");
                    else
                        Console.WriteLine("Previous usb driver not found");
                    return;
                }

            }

            // Reached with no arguments, more than one, or an unrecognised single argument.
            Console.WriteLine("usage: DevList remove|check");
        }
    }
}

/*
 * Moves the main window's height, width, top, left and state between the user settings and plain
 * properties: construction loads them once, and Save stores the current values and persists them.
 */
using System.Windows;
using NorroVia.Properties;

namespace NorroVia.Utils
{
    /// <summary>
    /// The main window's geometry as kept in the user settings: read when created, written back by
    /// Save.
    /// </summary>
    public class WindowSizeAndPositionManagement
    {
        public WindowSizeAndPositionManagement()
        {
            // Each cast unboxes the stored object, so a setting kept under another type throws
            // InvalidCastException here.
            WindowHeight = (double)Settings.Default["WindowHeight"];
            WindowWidth = (double)Settings.Default["WindowWidth"];
            WindowTop = (double)Settings.Default["WindowTop"];
            WindowLeft = (double)Settings.Default["WindowLeft"];
            WindowState = (WindowState)Settings.Default["WindowState"];
        }

        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public WindowState WindowState { get; set; }

        public void Save()
        {
            Settings.Default["WindowHeight"] = WindowHeight;
            Settings.Default["WindowWidth"] = WindowWidth;
            Settings.Default["WindowTop"] = WindowTop;
            Settings.Default["WindowLeft"] = WindowLeft;
            Settings.Default["WindowState"] = WindowState;
            // Without this call the values above stay in memory only and are lost when the
            // application exits.
            Settings.Default.Save();
        }
    }
}

/*
 * Exposes each user setting as a typed property over the base class's string-keyed store, through
 * one shared instance reached by Default. Each getter casts the stored object to its property's
 * type, so a property's key, default text and type must agree. When no user value exists, the
 * settings base converts the DefaultSettingValue text into that type.
 */
using System;
using System.Configuration;

namespace NorroVia.Properties
{
    /// <summary>
    /// User settings of the program, saved per user by Save(). Serial line values are the
    /// System.IO.Ports enum values as int (Parity.None = 0, StopBits.One = 1, Handshake.None = 0);
    /// FirmwareUpgradeDelay is in milliseconds, FirmwareUpgradeTotalDelay in seconds.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so access to its values is serialised across threads.
        /// The field is set once, when the class is first used, so every caller of Default sees the
        /// same values.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LoadSavePath
        {
            // The indexer key must match the property's name exactly; the base class finds no
            // setting for any other key and throws.
            get { return (string)this["LoadSavePath"]; }
            set { this["LoadSavePath"] = value; }
        }

        /// <summary>
        /// The default is a path relative to a Skins folder. The doubled backslash is the C# string
        /// escape, so the stored text holds one backslash.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Skins\\skin_db_light.xaml")]
        public string StartSkinDb
        {
            get { return (string)this["StartSkinDb"]; }
            set { this["StartSkinDb"] = value; }
        }

        /// <summary>
        /// The default text "False" becomes the bool false, which the getter unboxes.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WizardHiddenAtStartup
        {
            get { return (bool)this["WizardHiddenAtStartup"]; }
            set { this["WizardHiddenAtStartup"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LogicIdSupported
        {
            get { return (bool)this["LogicIdSupported"]; }
            set { this["LogicIdSupported"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FirFolder
        {
            get { return (string)this["FirFolder"]; }
            set { this["FirFolder"] = value; }
        }

        /// <summary>
        /// These six toolbar flags each default to true.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarGeneralVisible
        {
            get { return (bool)this["ToolbarGeneralVisible"]; }
            set { this["ToolbarGeneralVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarModeVisible
        {
            get { return (bool)this["ToolbarModeVisible"]; }
            set { this["ToolbarModeVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarToolsVisible
        {
            get { return (bool)this["ToolbarToolsVisible"]; }
            set { this["ToolbarToolsVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarViewVisible
        {
            get { return (bool)this["ToolbarViewVisible"]; }
            set { this["ToolbarViewVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarGoVisible
        {
            get { return (bool)this["ToolbarGoVisible"]; }
            set { this["ToolbarGoVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ToolbarActionVisible
        {
            get { return (bool)this["ToolbarActionVisible"]; }
            set { this["ToolbarActionVisible"] = value; }
        }

        /// <summary>
        /// The defaults are 10 ms per packet and 30 s in total. Because the units differ, convert
        /// before comparing: 30 s is 30000 ms, 3000 times the per-packet delay.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int FirmwareUpgradeDelay
        {
            get { return (int)this["FirmwareUpgradeDelay"]; }
            set { this["FirmwareUpgradeDelay"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public int FirmwareUpgradeTotalDelay
        {
            get { return (int)this["FirmwareUpgradeTotalDelay"]; }
            set { this["FirmwareUpgradeTotalDelay"] = value; }
        }

        /// <summary>
        /// The read and write timeouts share the default of 500.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public int RS232ReadTimeout
        {
            get { return (int)this["RS232ReadTimeout"]; }
            set { this["RS232ReadTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public int RS232WriteTimeout
        {
            get { return (int)this["RS232WriteTimeout"]; }
            set { this["RS232WriteTimeout"] = value; }
        }

        /// <summary>
        /// The defaults of the serial line settings give COM1 at 115200 baud, with 8 data bits,
        /// parity 0 (None), 1 stop bit (One) and handshake 0 (None).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("COM1")]
        public string PortName
        {
            get { return (string)this["PortName"]; }
            set { this["PortName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("115200")]
        public int BaudRate
        {
            get { return (int)this["BaudRate"]; }
            set { this["BaudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Parity
        {
            get { return (int)this["Parity"]; }
            set { this["Parity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public int DataBits
        {
            get { return (int)this["DataBits"]; }
            set { this["DataBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int StopBits
        {
            get { return (int)this["StopBits"]; }
            set { this["StopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Handshake
        {
            get { return (int)this["Handshake"]; }
            set { this["Handshake"] = value; }
        }

        /// <summary>
        /// The address is stored as plain text, and the getter parses nothing.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string ServerAddress
        {
            get { return (string)this["ServerAddress"]; }
            set { this["ServerAddress"] = value; }
        }

        /// <summary>
        /// The three ports default to the consecutive numbers 1025, 1026 and 1027. Each is stored
        /// as an int with no range check here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1025")]
        public int TcpPort
        {
            get { return (int)this["TcpPort"]; }
            set { this["TcpPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1026")]
        public int UdpPort
        {
            get { return (int)this["UdpPort"]; }
            set { this["UdpPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1027")]
        public int DiscoveryPort
        {
            get { return (int)this["DiscoveryPort"]; }
            set { this["DiscoveryPort"] = value; }
        }

        /// <summary>
        /// The default text "False" gives false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DHCP
        {
            get { return (bool)this["DHCP"]; }
            set { this["DHCP"] = value; }
        }
        /// <summary>
        /// The window geometry is kept as double, the type of WPF's Window size and position
        /// properties. The defaults give a 1024 by 768 window at the top-left corner (0, 0).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("768")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        /// <summary>
        /// The state is stored by enum name: the default text "Normal" becomes WindowState.Normal,
        /// and the getter casts back to that enum.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public System.Windows.WindowState WindowState
        {
            get { return (System.Windows.WindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }
    }
}

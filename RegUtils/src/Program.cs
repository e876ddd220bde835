using System;
using System.Diagnostics;
using Microsoft.Win32;



namespace RegUtils
{
    class Program
    {

        static int Main(string[] args)
        {
            string sCode24AB = "24AB11704B464FD4963A618E142C4026";
            string sCode4B58 = "4B583D6743DC4BD3AE817B40128D71C2";
            string sCode97ED = "97EDCD94B66846F88AEB9919C0845A2E";
            string sCodeB258 = "B2582161F35245259A0EE67CAE5FAF1A";
            string sCode = "";
            int iArg;
            bool isDry;

            if (args.Length > 0 )
            {
                // IndexOf takes the whole first argument as a substring, so "r", "R", "d" or "D"
                // select cases 0 to 3. Anything not found gives -1, which matches no case and
                // leaves sCode empty.
                iArg = "rRdD".IndexOf(args[0]);
                switch ( iArg )
                {
                    case 0:     //r
                        sCode = sCode24AB;
                        break;

                    case 1:     //R
                        sCode = sCode4B58;
                        break;

                    case 2:     //d
                        sCode = sCode97ED;
                        break;

                    case 3:     //D
                        sCode = sCodeB258;
                        break;
                }
            }

            // Dry mode is recognized only when the second argument is exactly "-dry".
            isDry = false;
            if (args.Length > 1)
            {
                if (args[1] == "-dry")
                    isDry = true;
            }


            // An unrecognized or missing selector ends here with exit code -1. A missing product
            // gives 1, and success gives 0.
            if (sCode == "")
            {
                Console.WriteLine("usage: RegUtils [r|R|d|D] [-dry]");
                return -1;
            }

            string sPacked, sName, sProductCode;
            RegistryKey rk;

            sPacked = ToPacket(sCode);
            sName = "";
            sProductCode = "";
            // The Installer UpgradeCodes key is named by the packed form of the upgrade code, so
            // the plain hex code is packed before the lookup.
            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\" + sPacked);
            if (rk != null)
            {
                // The product is taken from the first subkey name longer than 10 characters.
                foreach (string sk in rk.GetSubKeyNames())
                {
                    if (sk.Length > 10)
                    {
                        sName = sk;
                        break;
                    }
                }
                // A matching value name is also checked. Because this loop runs second, its match
                // replaces any subkey match.
                foreach (string sv in rk.GetValueNames())
                {
                    if (sv.Length > 10)
                    {
                        sName = sv;
                        break;
                    }
                }
                if (sName.Length > 0)
                {
                    // Unpacking restores plain hex order. The inserts then build a braced GUID:
                    // '{' at 0 shifts the hex to 1..32, and dashes at 9, 14, 19 and 24 give
                    // 8-4-4-4-12 groups, 38 characters in all.
                    sProductCode = ToPacket(sName);
                    sProductCode = sProductCode.Insert(0, "{");
                    sProductCode = sProductCode.Insert(9, "-");
                    sProductCode = sProductCode.Insert(14, "-");
                    sProductCode = sProductCode.Insert(19, "-");
                    sProductCode = sProductCode.Insert(24, "-");
                    sProductCode += "}";

                }
            }


            if (sProductCode.Length > 0)
            {
                Console.WriteLine("uninstalling " + sProductCode);
                string sys = Environment.GetFolderPath(Environment.SpecialFolder.System);

                if (isDry)
                {
                    Console.WriteLine("dry run: " + sys + "\\msiexec.exe" + "/x " + sProductCode);
                }
                else
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(sys + "\\msiexec.exe", "/x " + sProductCode + " /passive");
                    Process process = Process.Start(startInfo);
                    // WaitForExit with Int32.MaxValue milliseconds blocks until msiexec exits. The
                    // loop waits again if that timeout ever elapses first.
                    do
                    {
                    } while (process.WaitForExit(Int32.MaxValue) == false);

                    Console.WriteLine("Done!");
                }
            }
            else
            {
                Console.WriteLine("Program not found");
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// The input needs at least 32 characters. The first 8, the next 4 and the next 4
        /// characters are each reversed, and each of the last 8 pairs is swapped. For example,
        /// "12345678" becomes "87654321" and "AB" becomes "BA". Each step undoes itself, so
        /// applying it twice returns the input.
        /// </summary>
        private static string ToPacket(string s)
        {
            //convert to packed registry guid (works with 2 way as well)
            string q = "";
            int j;
            q = q + s[7];
            q = q + s[6];
            q = q + s[5];
            q = q + s[4];

            q = q + s[3];
            q = q + s[2];
            q = q + s[1];
            q = q + s[0];

            q = q + s[11];
            q = q + s[10];
            q = q + s[9];
            q = q + s[8];

            q = q + s[15];
            q = q + s[14];
            q = q + s[13];
            q = q + s[12];
            // j starts at the 17th character and steps by 2, so the loop covers indexes 16 to 31.
            j = 16 ;
            for (int i = 0; i < 8; i++)
            {
                q = q + s[j+1];
                q = q + s[j];
                j += 2 ;

            }
            return q;
        }




    }
}

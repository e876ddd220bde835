using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NorroVia.Models;

namespace NorroVia.Utils
{
    /// <summary>
    /// The update check: CheckFwVersion downloads the list of published firmware (and caches it in
    /// dbfwver.txt); the list read back from that file, whose revisions come from their labels,
    /// followed by the local .rdu files, becomes the firmware database the controllers and devices
    /// compare their revisions with.
    /// </summary>
    public static class CheckVersion
    {
        /// <summary>
        /// Given from the menu, the firmware versions found are shown when the list arrives.
        /// </summary>
        public static void Check(bool fromMenu)
        {
            CheckFwVersion.Check(delegate (List<FirmwareVersionModel> fwList)
            {
                TypeDataSource.LoadFwDbFromFile(CheckFwVersion.GetFwFilename());
                TypeDataSource.LoadFwDb();
                if (fromMenu)
                    MessageBox.Show(fwList.Count.ToString() + " firmware versions found:\n" + String.Join("\n", fwList.Select(x => x.Name + " " + x.RevisionLabel)), ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
    }
}

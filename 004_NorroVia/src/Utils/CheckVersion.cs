using System.Collections.Generic;
using System.Windows;
using NorroVia.Models;

namespace NorroVia.Utils
{
    /// <summary>
    /// The update check: CheckFwVersion downloads the list of published firmware (and caches it in
    /// dbfwver.txt), and the list becomes the firmware database the controllers and devices compare
    /// their revisions with.
    /// </summary>
    public static class CheckVersion
    {
        /// <summary>
        /// Unless silent, the number of firmware versions found is shown when the list arrives.
        /// </summary>
        public static void Check(bool silent)
        {
            CheckFwVersion.Check(delegate (List<FirmwareVersionModel> fwList)
            {
                TypeDataSource.SetFwDb(fwList);
                if (!silent)
                    MessageBox.Show(fwList.Count.ToString() + " firmware versions found", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
    }
}

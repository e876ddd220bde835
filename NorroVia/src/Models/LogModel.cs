/*
 * Writes timestamped log lines to a file in the application's documents folder and also passes
 * each line to the application's output message view. The constructor opens the file, so Log only
 * works once construction succeeds. A failure while opening or writing shows an error dialog and
 * then rethrows. Enable and Disable switch logging on or off.
 */
using System;
using NorroVia.Utils;
using System.IO;

namespace NorroVia.Models
{
    public class LogModel
    {
        StreamWriter sw;
        string logName = "Log.txt";
        object locklog = new object();
        /// <summary>
        /// Log reads this flag before taking the lock.
        /// </summary>
        bool enabled = true;

        public LogModel(string name = "Log.txt")
        {
            logName = name;

            //Open Log File
            try
            {
                string mydoc = App.GetMyDocPath();

                if (!Directory.Exists(mydoc))
                {
                    Directory.CreateDirectory(mydoc);
                }
                DateTime date = DateTime.Now;
                string format = "yyyyMMdd_HHmmss";
                string dd = date.ToString(format);
                
                // The timestamp is joined straight onto the name with no separator, so
                // constructions in different seconds create different files.
                string filePath = mydoc + Path.DirectorySeparatorChar + dd + logName;
                sw = new System.IO.StreamWriter(filePath);
                // AutoFlush pushes each line to disk as it is written, because the writer is never
                // closed here and the finalizer is empty.
                sw.AutoFlush = true;
                Log("log start " + System.DateTime.Now.ToString());
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Problem creating log file: " + e.Message, (System.Windows.Application.Current as App).svm.AppNameByVersion(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                throw e;
            }
        }

        public void Log(string s, KindStringPair.EKind kind = KindStringPair.EKind.DEBUG)
        {
            if (!enabled)
            {
                return;
            }
            // The lock keeps the file write and the output insertion together, so concurrent
            // callers add lines in the same order to both.
            lock (locklog)
            {
                try
                {
                    // "hh" is a 12-hour clock with no AM/PM marker.
                    string str = System.DateTime.Now.ToString("hh:mm:ss") + ": " + s;
                    System.IO.TextWriter.Synchronized(sw).WriteLine(str);
                    (System.Windows.Application.Current as App).svm.InsertOutputMessage(str,kind);
                    
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show("Problem writing log: " + e.Message, (System.Windows.Application.Current as App).svm.AppNameByVersion(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    throw e;
                }
            }
        }

        ~LogModel()
        {
        }

        internal void Disable()
        {
            enabled = false;
        }

        internal void Enable()
        {
            enabled = true;
        }
    }
}

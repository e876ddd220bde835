/*
 * Downloads a JSON list of published software, turns each entry into a FirmwareVersionModel and
 * saves that list as JSON in dbfwver.txt in the program's documents folder. Check stores the
 * caller's callback in a static field and starts an asynchronous download. The completion handler
 * parses the reply, writes the file and then calls the callback. The nested data-contract classes
 * mirror the reply's shape: a root holding a list, which holds the entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Runtime.Serialization.Json;
using System.IO;

using NorroVia.Models;

namespace NorroVia.Utils
{
    class CheckFwVersion
    {
        private const string checkUrl = "http://www.firmware-updates.example/Software/list/?IDlanguage=267&tag=tag1";

        /// <summary>
        /// One entry of the reply; each DataMember name must match its JSON key exactly, case
        /// included, or the serializer leaves that member at its default.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class Software
        {
            [System.Runtime.Serialization.DataMember]
            public string name { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string ID { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string date_created { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string date_modified { get; set; }

            [System.Runtime.Serialization.DataMember]
            public bool online { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string description { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string tags { get; set; }

            /// <summary>
            /// brand and type are read as ints and later cast to byte, keeping only the low 8 bits;
            /// for example, 258 becomes 2.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public int brand { get; set; }
            
            [System.Runtime.Serialization.DataMember]
            public int type { get; set; }
            
            [System.Runtime.Serialization.DataMember]
            public string version { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string URL { get; set; }
        }

        [System.Runtime.Serialization.DataContract]
        public class SwList
        {
            [System.Runtime.Serialization.DataMember]
            public string tag_requested { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int softwares_found { get; set; }

            /// <summary>
            /// Parsing reads only softwares from this level; softwares_found is filled only by
            /// SaveTest.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public List<Software> softwares { get; set; }
        }

        [System.Runtime.Serialization.DataContract]
        public class RootObject
        {
            [System.Runtime.Serialization.DataMember]
            public SwList list { get; set; }
        }

        /// <summary>
        /// Creates the documents folder if it is missing, so a later File.Create on this path does
        /// not fail for lack of a directory.
        /// </summary>
        static public string GetFwFilename()
        {
            string myDocPath = App.GetMyDocPath();

            if (!Directory.Exists(myDocPath))
                Directory.CreateDirectory(myDocPath);

            return myDocPath + Path.DirectorySeparatorChar + "dbfwver.txt";
        }

        /// <summary>
        /// Shared by every Check call: a later call replaces it, and whichever download completes
        /// next calls the latest callback.
        /// </summary>
        static DownloadCompletedHandler handler = null;

        /// <summary>
        /// Returns at once; WebClient raises the completion on the caller's synchronization
        /// context, which is the UI thread when Check is started from there.
        /// </summary>
        static public void Check(DownloadCompletedHandler callback)
        {
            handler = callback;

            WebClient c = new WebClient();
            c.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            c.DownloadStringAsync(new Uri(checkUrl));            
        }

        /// <summary>
        /// Writes a RootObject with two empty entries and softwares_found 2 to the same file,
        /// replacing its contents.
        /// </summary>
        static public void SaveTest()
        {
            RootObject ro = new RootObject();

            ro.list = new SwList();
            ro.list.softwares_found = 2;
            ro.list.softwares = new List<Software>();
            ro.list.softwares.Add(new Software());
            ro.list.softwares.Add(new Software());

            string filename = GetFwFilename();

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));

            using (FileStream fs = File.Create(filename))
            {
                ser.WriteObject(fs, ro);
                fs.Close();
            }
        }

        static private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On a download error, nothing is written and the callback is not called.
            if (e.Error == null)
            {
                List<FirmwareVersionModel> fwList = new List<FirmwareVersionModel>();

                // The reply string is turned back into UTF-8 bytes because the serializer reads
                // from a stream.
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(e.Result);

                using (MemoryStream ms = new System.IO.MemoryStream(buff))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RootObject));
                    RootObject ro = (RootObject)ser.ReadObject(ms);

                    uint idx = 0;
                    byte brand, type;

                    foreach (Software sw in ro.list.softwares)
                    {
                        brand = (byte)sw.brand;
                        type = (byte)sw.type;

                        fwList.Add(new FirmwareVersionModel(brand, type, idx, sw.name, sw.version));
                    }

                    string filename = GetFwFilename();

                    DataContractJsonSerializer serFw = new DataContractJsonSerializer(typeof(List<FirmwareVersionModel>));
                    // File.Create truncates any earlier file, so the file holds only the latest
                    // list.
                    using (FileStream fs2 = File.Create(filename))
                    {
                        serFw.WriteObject(fs2, fwList);
                        fs2.Close();
                    }
                }

                // The callback gets the same list that was just saved; a null callback is skipped.
                if (handler != null)
                    handler(fwList);
            }            
        }

        public delegate void DownloadCompletedHandler(List<FirmwareVersionModel> fwList);
    }
}

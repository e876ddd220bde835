using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Resources;
using Ionic.Zip;

using NorroVia.Models;

namespace NorroVia.Utils
{
    internal class AssemblyManager
    {
        private static List<Assembly> assemblyList = new List<Assembly>();
        private static List<string> assemblyNameList = new List<string>();

        public static Assembly GetAssembly(string path)
        {
            int index = assemblyNameList.IndexOf(path);
            if (index >= 0)
            {
                return assemblyList[index];
            }
            else
            {
                Assembly asm = Assembly.LoadFile(path);
                assemblyList.Add(asm);
                assemblyNameList.Add(path);
                return asm;
            }
        }
    }
}

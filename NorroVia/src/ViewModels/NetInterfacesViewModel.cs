/*
 * Exposes the static NetInterfaceManager state for binding and keeps UseThis and CurrentIndex
 * consistent, with an index of -1 meaning no interface is chosen.
 */
using System.Net;
using System.Collections.Generic;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    class NetInterfacesViewModel : ViewModelBase
    {
        public List<string> NetList
        {
            get { return NetInterfaceManager.NetList; }
        }
        public bool UseThis
        {
            get { return NetInterfaceManager.UseThis; }
            set 
            { 
                if (value != UseThis)
                {
                    NetInterfaceManager.UseThis = value;
                    // Turning UseThis on selects the first interface only when the list has any;
                    // with an empty list the index stays as it was. Turning it off always sets -1.
                    if (UseThis)
                    {
                        if (NetList.Count > 0)
                        {
                            NetInterfaceManager.CurrentIndex = 0;
                            OnPropertyChanged("CurrentIndex");
                        }
                    }
                    else
                    {
                        NetInterfaceManager.CurrentIndex = -1;
                        OnPropertyChanged("CurrentIndex");
                    }
                    OnPropertyChanged("UseThis");
                }
            }
        }

        public IPAddress CurAddress
        {
            get { return NetInterfaceManager.CurAddress; }
        }
        public int CurrentIndex
        {
            get { return NetInterfaceManager.CurrentIndex; }
            set
            {
                if (value != CurrentIndex)
                {
                    NetInterfaceManager.CurrentIndex = value;
                    // Any index other than -1 forces UseThis on. Example: choosing index 2 sets
                    // UseThis true and raises it, while choosing -1 leaves UseThis unchanged.
                    if (CurrentIndex != -1)
                    {
                        NetInterfaceManager.UseThis = true;
                        OnPropertyChanged("UseThis");
                    }
                    OnPropertyChanged("CurrentIndex");
                }
            }
        }
    }
}

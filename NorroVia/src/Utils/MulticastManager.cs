/*
 * Hands out one-byte multicast addresses from a static pool of 200 slots covering 33 to 232, each
 * marked free or taken. GetAddress claims the lowest free one, or returns 255 when all are taken,
 * and ReleaseAddress or ReleaseAll free them again.
 */
using System;
using System.Linq;

namespace NorroVia.Utils
{
    class MulticastManager
    {
        #region encapsulation

        private class MulticastAddress
        {
            public byte Address { get; set; }
            public bool Free { get; set; }
        }

        #endregion

        #region field & property

        private const byte minAddress = 33;
        private const byte maxAddress = 232;
        private static MulticastAddress[] addressList = new MulticastAddress[200];
        private static Object lockme = new Object();
        #endregion
        #region ctor

        static MulticastManager()
        {
            // Slot i holds 33 + i, so the last slot holds 232.
            byte addr = minAddress;
            for (int i = 0; i < 200; i++)
            {
                addressList[i] = new MulticastAddress();
                addressList[i].Address = addr++;
                addressList[i].Free = true;
            }
        }

        #endregion
        #region methods

        public static byte GetAddress()
        {
            lock (lockme)
            {
                MulticastAddress found = addressList.FirstOrDefault(x => x.Free == true);

                if(found != null)
                {
                    found.Free = false;
                    return found.Address;
                }
            }
            return 255;
        }

        public static void ReleaseAddress(byte ad)
        {
            // The index is the address minus 33, e.g. 40 frees slot 7; ad must be one that
            // GetAddress returned, since values outside 33–232 index outside the array.
            addressList[(ad - minAddress)].Free = true;
        }

        public static void ReleaseAll()
        {
            foreach (MulticastAddress a in addressList)
                a.Free = true;
        }

        #endregion

    }
}

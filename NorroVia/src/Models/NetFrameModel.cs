using System;

namespace NorroVia.Models
{
   /// <summary>
   /// Fills a caller-supplied buffer of fixed size with frame bytes arriving in pieces; the buffer
   /// is used in place, never copied or resized.
   /// </summary>
   internal class NetFrameModel
    {
       private byte[] data;
       private int curIndex = 0;

       public NetFrameModel(byte[] _buffer)
        {
            data = _buffer;
            curIndex = 0;
        }

       /// <summary>
       /// Aggiunge byte all'array di dati
       /// </summary>
       /// <param name="_data">Array da cui copiare i byte</param>
       /// <param name="srcOffset">Index da cui leggere i byte</param>
       /// <param name="dim">Numero di byte da scrivere</param>
       public bool  AddData(byte[] _data,int srcOffset, int dim)
        {
            // A chunk that would overrun the buffer is rejected whole, so no partial copy happens
            // and curIndex is unchanged.
            if (curIndex + dim <= data.Length)
            {
                Array.Copy(_data, srcOffset, data, curIndex, dim);
                curIndex += dim;
            }
            else
            {
                throw new Exception("frame buffer troppo piccolo");
            }
            
            // True while more bytes are expected; false once exactly data.Length bytes have
            // arrived, e.g. 10+6 into a 16-byte buffer.
            return curIndex < data.Length;
        }


   }
}

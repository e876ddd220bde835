/*
 * Status model built empty and given raw reply bytes through FromBuffer.
 */
namespace NorroVia.Models
{
    public class StatusModel
    {
        public StatusModel() { }

        public void FromBuffer(byte[] data)
        {
            
        }       
    }
}

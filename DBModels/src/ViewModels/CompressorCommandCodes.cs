using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// The bridge commands of the compressor: its gain table, its parameters as descriptors and
    /// the request for them.
    /// </summary>
    public enum CompressorCommandCodes : ushort
    {
        SET_VALUES_AS_GAINS = CompressorModel.SET_DRC_VALUE_CMD,
        SET_VALUES_AS_DESCRIPTORS = CompressorModel.SET_DRC_DESCRIPTOR_CMD,
        GET_VALUES_AS_DESCRIPTORS = CompressorModel.GET_DRC_DESCRIPTOR_CMD
    }
}

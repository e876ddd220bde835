using System.Windows.Threading;

namespace DBModels.Interfaces
{
    /// <summary>
    /// A tool of an audio channel (equalizer, crossover, compressor) whose sends the channel strip
    /// holds back while a thumb is dragged and repeats on the drag timer.
    /// </summary>
    public interface IAudioTool
    {
        void SendData();

        bool DisableSendData { get; set; }

        IAudioTool GetPairAudioTool();

        int ChnIndex { get; }

        DispatcherTimer ThumbDragTimer { get; }
    }

    /// <summary>
    /// Raised by an equalizer after it has sent its filters.
    /// </summary>
    public delegate void EqSendCommandEventHandler(object sender);
}

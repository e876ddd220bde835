namespace UsbBurner.Utils
{
    /// <summary>
    /// The state of a program or verify run, shared by the view (which sends) and the UsbManager
    /// (which moves it on the device's answers). Every change is reported through OnFuState.
    /// </summary>
    public class FirmwareUpgradeState
    {
        public enum FUState
        {
            IDLE
            , PROGRAM_START
            , VERIFY_START
            , WAITERASE
            , WAITVERIFYERASE
            , PROGRAM
            , VERIFY
            , WAITPROG
            , WAITVERIFY
            , PROGRAM_DONE
            , VERIFY_DONE
            , VERIFY_ERROR
            , ABORT
            , RUN_APPLICATION
            , GET_STATUS
        };

        public delegate void FuStateHandler(FUState state);
        public event FuStateHandler OnFuState;

        // Written by the USB reader thread and by the view's dispatcher.
        volatile FUState _fuState;

        public FUState FuState
        {
            get { return _fuState; }
            set
            {
                _fuState = value;
                if (OnFuState != null)
                    OnFuState(value);
            }
        }
    }
}

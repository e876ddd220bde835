/*
 * A view model with no public members that holds a private list of ERegisteringStatus values, a
 * four-state registration enum declared inside the class.
 */
using System.Collections.Generic;

namespace NorroVia.ViewModels
{
    class MasterViewModel : ViewModelBase
    {
        List<ERegisteringStatus> regStatusList = new List<ERegisteringStatus>();

        public MasterViewModel()
        {
        }

        private enum ERegisteringStatus
        {
            NOT_REG = 0,
            REGISTERING,
            REG_OK,
            REG_ERROR
        };
    }
}

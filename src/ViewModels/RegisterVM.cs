/*
 * Derives from BaseViewModel and keeps the AppVM passed in at construction.
 */
using SierraStep.Helpers;

namespace SierraStep.ViewModels
{
    public class RegisterVM : BaseViewModel
    {
        private readonly AppVM applicationVM;

        public RegisterVM(AppVM applicationVM)
        {
            this.applicationVM = applicationVM;
        }
    }
}

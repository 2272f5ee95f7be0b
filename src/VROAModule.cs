using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.VROAModule.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule
{
    /// <summary>
    /// The VRA module as the suite loads it: the suite hands it the module controller and asks it
    /// for the module's view model.
    /// </summary>
    public class VROAModule : Module
    {
        public VROAModule(IModuleController moduleController) : base(moduleController, ModuleId.VROA)
        {
        }

        protected override BaseViewModel CreateViewModel()
        {
            return new VROAViewModel(this);
        }
    }
}

/*
 * Registers each creatable type whose name ends in Service as a lazy singleton behind its
 * interfaces, then makes ChooseServiceViewModel the first view model shown.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;


using Cirrious.MvvmCross.ViewModels;
using SynoTix.Core.ViewModels;

namespace SynoTix.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterAppStart<ChooseServiceViewModel>();
        }
    }
}

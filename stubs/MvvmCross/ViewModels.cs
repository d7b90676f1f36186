// Stand-in for MvvmCross 3's view model layer (not served here): the application and its app start, view
// models with property change and navigation, navigation requests handed to the platform's view dispatcher,
// the loader that builds a screen through IoC and calls its Init, and commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxViewModel : INotifyPropertyChanged
    {
    }

    public interface IMvxAppStart
    {
        void Start();
    }

    /// <summary>Registered by the platform's start: shows and closes screens.</summary>
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool Close(IMvxViewModel viewModel);
    }

    public class MvxViewModelRequest
    {
        /// <summary>The values are the public properties of the given object, as invariant strings.</summary>
        public MvxViewModelRequest(Type viewModelType, object parameterValuesObject)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValuesObject == null
                ? new Dictionary<string, string>()
                : parameterValuesObject.GetType().GetProperties().ToDictionary(
                    p => p.Name, p => Convert.ToString(p.GetValue(parameterValuesObject), CultureInfo.InvariantCulture));
        }

        public Type ViewModelType { get; }
        public IDictionary<string, string> ParameterValues { get; }
    }

    public static class MvxViewModelLoader
    {
        /// <summary>Builds the view model through IoC and calls its Init, each parameter taking the value of its name.</summary>
        public static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            var init = request.ViewModelType.GetMethod("Init");
            if (init != null)
            {
                init.Invoke(viewModel, init.GetParameters()
                    .Select(p => request.ParameterValues.TryGetValue(p.Name, out var value) ? value : null).ToArray());
            }
            return viewModel;
        }
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>The concrete public classes of the application's assembly.</summary>
        protected IEnumerable<Type> CreatableTypes() =>
            GetType().GetTypeInfo().Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructors().Any());

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel =>
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start() =>
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), null));
    }

    public abstract class MvxViewModel : MvxMainThreadDispatchingObject, IMvxViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)));
        }

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel =>
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), parameterValuesObject));

        protected bool Close(IMvxViewModel viewModel) => Mvx.Resolve<IMvxViewDispatcher>().Close(viewModel);
    }

    public class MvxCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Keeps the shown view models as a stack whose last element is the one on screen. ShowViewModel
 * and Close change the stack and write the new top as its type name and one line per public
 * property. A change notification from the top view model rewrites just that property.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

namespace SynoTix.Phone
{
    /// <summary>
    /// The screens as text: the shown view model's name and public properties, each property again when the
    /// view model raises its change; closing a screen shows the one before.
    /// </summary>
    public class ConsoleScreens : IMvxViewDispatcher
    {
        private readonly List<IMvxViewModel> _stack = new List<IMvxViewModel>();
        private readonly TextWriter _output;

        public ConsoleScreens(TextWriter output)
        {
            _output = output;
        }

        public IMvxViewModel Current => _stack.LastOrDefault();

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // A screen that this one opens while it loads stays on top of it.
            var index = _stack.Count;
            var viewModel = MvxViewModelLoader.LoadViewModel(request);
            viewModel.PropertyChanged += (sender, e) =>
            {
                // Handlers are never detached here, so this check stops a screen below the top, or
                // one already closed, from printing its changes.
                if (sender == Current)
                    PrintProperty(sender, sender.GetType().GetProperty(e.PropertyName));
            };
            // The count was taken before loading because a screen shown during the load is
            // appended at the end. Inserting at the old count puts this one beneath it, and it is
            // printed only if nothing landed above it.
            _stack.Insert(index, viewModel);
            if (viewModel == Current)
                Print(viewModel);
            return true;
        }

        public bool Close(IMvxViewModel viewModel)
        {
            // Only the first occurrence is removed. A view model that is not on the stack leaves
            // the stack unchanged, yet the top is still printed again.
            _stack.Remove(viewModel);
            if (Current != null)
                Print(Current);
            return true;
        }

        private void Print(object viewModel)
        {
            _output.WriteLine("== " + viewModel.GetType().Name);
            foreach (var property in viewModel.GetType().GetProperties())
                PrintProperty(viewModel, property);
        }

        private void PrintProperty(object viewModel, PropertyInfo property)
        {
            object value;
            try
            {
                value = property.GetValue(viewModel);
            }
            catch (TargetInvocationException)
            {
                return; // the screen doesn't hold what this property reads
            }
            // Strings are enumerable too, so they are kept out of the list form. A list prints one
            // indexed line per item, with each of the item's public properties as name=value.
            if (value is IEnumerable list && value is not string)
            {
                _output.WriteLine("  " + property.Name + ":");
                var index = 0;
                foreach (var item in list)
                    _output.WriteLine($"    [{index++}] " + string.Join(", ",
                        item.GetType().GetProperties().Select(p => p.Name + "=" + Format(p.GetValue(item)))));
            }
            else
            {
                _output.WriteLine("  " + property.Name + ": " + Format(value));
            }
        }

        /// <summary>
        /// Text over 80 characters shows only its first 40 and its length, so 100 characters gives
        /// 40 characters and then "... (100 characters)". Null becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private static string Format(object value) => value switch
        {
            ICommand => "(command)",
            string text when text.Length > 80 => text.Substring(0, 40) + $"... ({text.Length} characters)",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }
}

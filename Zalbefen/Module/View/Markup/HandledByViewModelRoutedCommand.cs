/*
 * Routes a WPF command to a view model by name: CanExecute asks CanCommandExecute and Execute
 * calls ExecuteCommand with the command string, optionally on a worker thread. The target and view
 * model are held weakly, and a missing view model is picked up later from the element's Loaded
 * event or from UpdateTarget. For event-driven use, UpdateTarget binds a parameter onto a numbered
 * attached property of the target, which Execute reads back. Execution errors are logged through
 * IExceptionService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Zalbefen.Module.View;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup {
    public sealed class HandledByViewModelRoutedCommand : ICommand, IEventCommand {
        private readonly string _EventName;
        private readonly BindingBase parameterBinding;
        /// <summary>
        /// Weak, so the command does not keep the view model alive; once it is collected,
        /// CanExecute returns false and Execute does nothing.
        /// </summary>
        private WeakReference viewModelRef;
        /// <summary>
        /// True while an asynchronous run is in progress, which makes CanExecute return false until
        /// the worker finishes.
        /// </summary>
        private bool isExecutingAsync;
        private readonly bool isAsync;
        private WeakReference targetRef;
        private int handlerIndex;

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so the InvalidateRequerySuggested calls in
        /// this class are what make WPF call CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public HandledByViewModelRoutedCommand(FrameworkElement element, string command)
            : this(element.GetViewModel(), command, element, null, null, false) {
        }

        internal HandledByViewModelRoutedCommand(INotifyPropertyChanged viewModel, string command, UIElement target, string eventName, BindingBase parameterBinding, bool isAsync) {
            Command = command;
            _EventName = eventName;
            this.parameterBinding = parameterBinding;
            this.isAsync = isAsync;

            targetRef = new WeakReference(target);
            viewModelRef = new WeakReference(viewModel);

            // Without a view model yet, TargetLoaded fills viewModelRef once a FrameworkElement
            // target loads.
            if (viewModel == null) {
                FrameworkElement element = target as FrameworkElement;
                if (element != null)
                    element.Loaded += TargetLoaded;
            }
        }

        public string Command { get; private set; }

        string IEventCommand.EventName {
            get { return _EventName; }
        }

        public UIElement Target {
            get { return targetRef.Target as UIElement; }
        }

        public INotifyPropertyChanged ViewModel {
            get { return viewModelRef.Target as INotifyPropertyChanged; }
        }

        public ViewModelInformation ViewModelInformation {
            get { return ViewModelInformation.Get(ViewModel); }
        }

        public bool CanExecute(object parameter) {
            if (isExecutingAsync)
                return false;

            INotifyPropertyChanged viewModel = viewModelRef.Target as INotifyPropertyChanged;
            if (viewModel == null)
                return false;

            return viewModel.CanCommandExecute(Command, parameter);
        }

        public void Execute(object parameter) {
            try {
                if (!string.IsNullOrEmpty(_EventName)) {
                    // With an event name set, the parameter is the element carrying the attached
                    // parameter properties, and the value on ParameterN for this handler's index
                    // replaces it; a parameter that is not a DependencyObject passes through
                    // unchanged.
                    DependencyObject dependencyObject = parameter as DependencyObject;
                    if (dependencyObject != null)
                        parameter = dependencyObject.GetValue(GetProperty(handlerIndex));
                }

                INotifyPropertyChanged viewModel = viewModelRef.Target as INotifyPropertyChanged;
                if (viewModel != null) {
                    if (isAsync) {
                        isExecutingAsync = true;
                        CommandManager.InvalidateRequerySuggested();

                        // Captured on the calling thread so the worker can post logging and the
                        // final requery back to it.
                        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

                        // Delegate BeginInvoke runs the lambda on a thread-pool thread and returns
                        // at once; errors there never reach the outer catch, so they are logged
                        // through the dispatcher.
                        new Action(() => {
                            try {
                                viewModel.ExecuteCommand(Command, parameter);
                            } catch (Exception ex) {
                                dispatcher.BeginInvoke(new Action<Exception>(LogException), ex);
                            } finally {
                                isExecutingAsync = false;
                                dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
                            }
                        }).BeginInvoke(null, null);
                    } else
                        viewModel.ExecuteCommand(Command, parameter);
                }
            } catch (Exception currentException) {
                LogException(currentException);
            }
        }

        private static void LogException(Exception exception) {
            // Unwraps one level of TargetInvocationException so the log shows the exception thrown
            // inside the invoked method.
            Exception logException = exception is TargetInvocationException ? exception.InnerException : exception;
            ServiceLocator.GetService<IExceptionService>().Log(logException);
        }

        /// <summary>
        /// Shared by every instance: entry i is the attached property named Parameter plus i,
        /// registered once and reused, because registering the same name twice for one owner type
        /// throws.
        /// </summary>
        private static readonly List<DependencyProperty> parameterProperties = new List<DependencyProperty>();

        private void TargetLoaded(object sender, RoutedEventArgs e) {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null) {
                INotifyPropertyChanged viewModel = element.GetViewModel();
                if (viewModel != null) {
                    // Unhooked only after a view model is found, so each later Loaded retries
                    // until one appears.
                    element.Loaded -= TargetLoaded;

                    viewModelRef.Target = viewModel;

                    CommandManager.InvalidateRequerySuggested();

                }
            }
        }

        void IEventCommand.UpdateTarget(FrameworkElement newTarget, int index) {
            handlerIndex = index;

            // Binding onto the new target's ParameterN lets Execute read the current bound value
            // from it.
            if (parameterBinding != null)
                newTarget.SetBinding(GetProperty(handlerIndex), parameterBinding);

            targetRef = new WeakReference(newTarget);

            // If the view model is gone or was never found, the new target's is taken; either way
            // viewModelRef then refers to newViewModel, which may be null.
            if (viewModelRef.Target == null) {
                INotifyPropertyChanged newViewModel = newTarget.GetViewModel();
                if (newViewModel != null) {
                    viewModelRef.Target = newViewModel;
                    CommandManager.InvalidateRequerySuggested();
                }

                viewModelRef = new WeakReference(newViewModel);
            }
        }

        private static DependencyProperty GetProperty(int index) {
            // Registers missing properties in order up to the requested index: with none
            // registered, GetProperty(2) adds Parameter0, Parameter1 and Parameter2 and returns
            // Parameter2.
            while (index >= parameterProperties.Count) {
                parameterProperties.Add(DependencyProperty.RegisterAttached("Parameter" + parameterProperties.Count, typeof(object), typeof(HandledByViewModelRoutedCommand)));
            }

            return parameterProperties[index];
        }
    }
}

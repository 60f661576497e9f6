// Stand-in for the AvalancheX view model base: the host initializes a view model, which loads its
// dials and model under a busy block; exceptions go to the IExceptionHandler.
using System;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Client.Interfaces;
using AvalancheX.ComponentModel;
using AvalancheX.Copy;
using AvalancheX.Tools;

namespace AvalancheX.Client
{
    /// <summary>
    /// Gives a view model a model whose ChildChanged subscription moves with each new value, a busy
    /// counter exposed as IsBusy, and load and save entry points. InitializeAsync stores the
    /// parameters, lets a derived class read them and loads the required dials, stopping before the
    /// model if any of that throws. Load and save run the overridable core inside a busy block and
    /// hand any exception to the exception handler instead of rethrowing.
    /// </summary>
    public abstract class ViewModelBase<T> : ObservableBase
        where T : class
    {
        private T _model;
        private int _busyCount;

        protected ViewModelBase(IExceptionHandler exceptionHandler, IViewService viewService)
        {
            ExceptionHandler = exceptionHandler;
            ViewService = viewService;
        }

        public T Model
        {
            get
            {
                return _model;
            }
            protected set
            {
                T oldValue = _model;
                if (oldValue is INotifyChildChanged oldModel)
                {
                    oldModel.ChildChanged -= OnModelChildChanged;
                }
                _model = value;
                if (value is INotifyChildChanged newModel)
                {
                    newModel.ChildChanged += OnModelChildChanged;
                }
                OnModelChanged(oldValue, value);
                OnPropertyChanged(nameof(Model));
            }
        }

        public bool IsBusy => _busyCount > 0;

        protected ParameterMap Parameters { get; private set; } = new ParameterMap();

        protected DialContainer DialContainer { get; } = new DialContainer();

        protected CommandManager CommandManager { get; } = new CommandManager();

        protected IExceptionHandler ExceptionHandler { get; }

        protected IViewService ViewService { get; }

        /// <summary>
        /// Gets a new block that keeps the view model busy until it is disposed.
        /// </summary>
        protected IDisposable BusyBlock => new StateBlock(() => SetBusy(1), () => SetBusy(-1));

        /// <summary>
        /// Initializes the view model with its parameters, loads its dials and its model.
        /// </summary>
        public async Task InitializeAsync(ParameterMap parameters)
        {
            try
            {
                Parameters = parameters ?? new ParameterMap();
                InitializeParameters(Parameters);
                await DialContainer.LoadAsync(GetRequiredDialCodes());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
                return;
            }
            await LoadModelAsync();
        }

        public async Task LoadModelAsync()
        {
            try
            {
                using (BusyBlock)
                {
                    await LoadModelCore();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        public Task RefreshModelAsync()
        {
            return LoadModelAsync();
        }

        public async Task SaveModelAsync()
        {
            try
            {
                using (BusyBlock)
                {
                    await SaveModelCore();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        public bool CanSaveModel()
        {
            return Model is ISavable savable && savable.IsSavable && !IsBusy;
        }

        protected virtual string[] GetRequiredDialCodes()
        {
            return Array.Empty<string>();
        }

        protected virtual void InitializeParameters(ParameterMap parameters)
        {
        }

        protected virtual Task LoadModelCore()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the model and takes the saved object as the model.
        /// </summary>
        protected virtual async Task SaveModelCore()
        {
            Model = (T)await ((ISavable)Model).SaveObjectAsync();
        }

        protected virtual void OnModelChanged(T oldValue, T newValue)
        {
        }

        protected virtual void OnModelChildChanged(object sender, ChildChangedEventArgs e)
        {
        }

        protected bool CanShowView(ViewCriteria viewCriteria)
        {
            return ViewService.CanShowView(viewCriteria);
        }

        protected Task<TResult> ShowView<TResult>(ViewCriteria viewCriteria)
        {
            return ViewService.ShowView<TResult>(viewCriteria);
        }

        protected Task ShowView(ViewCriteria viewCriteria)
        {
            return ViewService.ShowView(viewCriteria);
        }

        private void SetBusy(int change)
        {
            _busyCount += change;
            OnPropertyChanged(nameof(IsBusy));
        }
    }
}

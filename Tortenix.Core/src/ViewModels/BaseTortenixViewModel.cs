using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Async;

using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static MvvmCross.Mvx;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Base viewmodel for all tortenix viewmodels
    /// </summary>
    /// <typeparam name="TModel">Model type</typeparam>
    /// <typeparam name="TViewModelParameters">Initialization parameter type</typeparam>
    public abstract class BaseTortenixViewModel<TModel, TViewModelParameters> : BaseViewModel<TViewModelParameters>, ISearchable where TModel : class
    {
        private TModel model;

        private NotifyTaskCompletion<TModel> loadModel;

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public TModel Model
        {
            get => model; set
            {
                // Every non-null assignment runs UpdateData, even when it is the same instance
                // again.
                model = value;

                if (model != null)
                {
                    UpdateData();
                }

                RaisePropertyChanged(() => Model);
            }
        }

        // Access the Tortenix DataService through the IoC container since it can be used everywhere
        protected IDataService DataService => Resolve<IDataService>();
        protected ISearchService SearchService => Resolve<ISearchService>();

        public event EventHandler ModelCreated;

        /// <summary>
        /// Lets subclasses start loading in the constructor; the model may be set before the
        /// subclass constructor body runs.
        /// </summary>
        protected BaseTortenixViewModel(Task<TModel> createModelTask)
        {
            SetCreateModelTask(createModelTask);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTortenixViewModel{TModel, TViewModelParameters}"/> class.
        /// </summary>
        protected BaseTortenixViewModel()
        {
        }

        protected void SetCreateModelTask(Task<TModel> createModelTask, Boolean showLoading = true)
        {
            // if a model could be created synchronously, no loading is required
            if (createModelTask.IsCompleted)
            {
                Trace.Info("SetCreateModelTask Task bereits abgeschlossen ");
                // Result rethrows the exception of a faulted task here.
                Model = createModelTask.Result;

                OnModelCreated();

                return;
            }
            else
            {
                Trace.Info("SetCreateModelTask Task ShowLoading");
            }

            if(showLoading)
				ShowLoading();

            // Detach from the previous loader so a slower earlier task cannot overwrite the newer
            // model.
            if (loadModel != null)
            {
                loadModel.PropertyChanged -= LoadModel_PropertyChanged;
            }

            loadModel = new NotifyTaskCompletion<TModel>();
            loadModel.PropertyChanged += LoadModel_PropertyChanged;

            // SetTask may report completion itself, which happens when the task finished after the
            // first check.
            if (loadModel.SetTask(createModelTask))
            {
                Trace.Info("LoadModel Task bereits abgeschlossen");
                Model = loadModel.Task.Result;

                OnModelCreated();
            }
        }

        public override void OnClose()
        {
            if (loadModel != null)
            {
                loadModel.PropertyChanged -= LoadModel_PropertyChanged;
            }
            base.OnClose();
        }

        private void OnModelCreated()
        {
            ModelCreated?.Invoke(this, EventArgs.Empty);


			// Also hides the loading dialog when none was shown, for example when showLoading was
			// false.
			HideLoading();
        }

        private void LoadModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Result notification sets the model; a faulted or canceled task only closes the
            // loading dialog.
            if (e.PropertyName.Equals("Result"))
            {
                Model = (sender as NotifyTaskCompletion<TModel>).Task.Result;

                OnModelCreated();
            }
            else if (sender is NotifyTaskCompletion<TModel> completion && completion.Task != null
                     && (completion.Task.IsFaulted || completion.Task.IsCanceled))
            {
                completion.PropertyChanged -= LoadModel_PropertyChanged;
                HideLoading();
            }
        }

        public  virtual string GetSearchKey()
        {
            // Empty by default; subclasses give the text used for search.
            return "";
        }
    }
}

/*
 * Generic MvvmCross base view model. It gives change-notifying loading and busy flags, a lazily
 * built BackPressed command routed to the virtual OnBackPressed, and helpers for the messenger and
 * for captions. The messenger is resolved from the IoC container on each use. A shared taskResult
 * slot collects the outcome of asynchronous operations. TaskResultHandling passes it to the
 * registered IExceptionHandler and then replaces it with an empty result.
 */
using System;
using System.Windows.Input;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.UI;
using Tortenix.Core.Captions;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.ViewModels
{
    using ApplicationObjects;
    using Converters;
    using Database;
    using Helpers;

    using MvvmCross;
    using MvvmCross.Commands;
    using Network.Synchronization.ServerModels;
    using MvvmCross.Plugin.Messenger;
    using Services;

    using Services.Messages;

    public class BaseViewModel<TviewmodelParameters> : MvvmCross.ViewModels.MvxViewModel<TviewmodelParameters>
    {
        #region Variables
        
        private MvxCommand backPressed;

        private bool isLoading;
        private bool bussy;
        private bool movesToBackground;

        /// <summary>
        /// Shared outcome slot that operations fill and TaskResultHandling consumes. It starts as
        /// an empty result.
        /// </summary>
        public TaskResult<object> taskResult { get; set; } = new TaskResult<object>();

        public void GenerateNewTaskResult<TResult>()
        {
            this.taskResult = (TaskResult<object>)new TaskResult<TResult>();
        }

        private string loadingCaption = string.Empty;

        #endregion

        #region Properties

        public string LoadingCaption
        {
            get { return this.loadingCaption; }
            set
            {
                // While the current caption is null, any assignment raises a change.
                if (this.loadingCaption == null || !(this.loadingCaption.Equals(value)))
                {
                    this.loadingCaption = value;
                    this.RaisePropertyChanged(() => this.LoadingCaption);
                }
            }
        }

        public ICommand BackPressed
        {
            get
            {
                // Created on first access and reused afterwards; execution goes to the virtual
                // OnBackPressed.
                this.backPressed = this.backPressed ?? new MvxCommand(this.OnBackPressed);
                return this.backPressed;
            }
        }

        private IMvxMessenger MvxMessenger
        {
            // Resolved from the container on every access rather than cached.
            get { return Mvx.IoCProvider.Resolve<IMvxMessenger>(); }
        }
 
        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                if (this.isLoading != value)
                {
                    this.isLoading = value;
                    this.RaisePropertyChanged(() => this.IsLoading);
                }
            }
        }

        public bool Bussy
        {
            get { return this.bussy; }
            set
            {
                if (this.bussy != value)
                {
                    this.bussy = value;
                    this.RaisePropertyChanged(() => this.Bussy);
                }
            }
        }

        public bool ShowViewModelCalled { get; set; }

        public event EventHandler<EventArgs<bool>> ShowViewModelCalledEvent;

        public bool CloseCalled { get; set; }

        #endregion

        #region Methods

        protected MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action) where TMessage : MvxMessage
        {
            // The caller must keep the returned token, because the subscription lives only as long
            // as the token is referenced.
            return this.MvxMessenger.Subscribe(action);
        }

        protected void Unsubscribe<TMessage>(MvxSubscriptionToken id) where TMessage : MvxMessage
        {
            this.MvxMessenger.Unsubscribe<TMessage>(id);
        }

        public string GetText(string key)
        {
            return CaptionsManager.Instance.GetText(key);
        }

        protected void FireMessage(MvxMessage message)
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(message);
        }

        public virtual void UpdateData()
        {
            // An empty property name tells bound views that every property may have changed.
            this.RaisePropertyChanged(string.Empty);
        }

        protected void ShowLoading(string newLoadingCaption = null)
        {
            // Passing null keeps the previous caption, while an empty string replaces it.
            if (newLoadingCaption != null)
            {
                this.LoadingCaption = newLoadingCaption;
            }
            
            this.IsLoading = true;
        }

        protected void HideLoading()
        {
            this.IsLoading = false;
        }

        public virtual void OnClose()
        {
            this.CloseCalled = true;
        }

        protected virtual void OnBackPressed()
        {
            // virtual
        }

        public void ReturnToRootViewModel()
        {
            // Only saves; the overriding SaveData decides what is written.
            this.SaveData();
        }

        public virtual void SaveData()
        {
            // virtual
        }

        public void TaskResultHandling(bool printException = false, bool showMessageBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            try
            {
                // taskResult is reset only after the handler returns normally. If the handler
                // throws, the exception propagates and the current result is kept.
                Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(this.taskResult, printException, showMessageBox, confirm, okClicked, cancelClicked, rethrowException);
                this.taskResult = new TaskResult<object>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void MovesToBackground(bool value)
        {
            this.movesToBackground = value;
        }

        /// <summary>
        /// The navigation parameter is ignored at this level.
        /// </summary>
        public override void Prepare(TviewmodelParameters parameter)
        {
        }
        #endregion
    }

}

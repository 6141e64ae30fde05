using System;
using System.Threading.Tasks;
namespace Tortenix.Services.DataService
{
    /// <summary>
    /// Holds one refreshable model and runs its update function at most once at a time per
    /// instance.
    /// </summary>
    public class AsyncDataModel
    {
        private bool updateRunning;
        public bool UpdateRunning
        {
            get { return updateRunning; }
            set { updateRunning = value; }
        }

        // Data Model must be a property since the model will be passed around
        private object model;
        public object Model
        {
            get { return model; }
            set { model = value; }
        }

        private Task[] updateTask;
        public Task[] UpdateTask
        {
            get { return updateTask; }
            private set { updateTask = value; }
        }


        public Func<AsyncDataModel, Task> UpdateFunction { get; set; }



        public AsyncDataModel(Func<AsyncDataModel, Task> updateFunction, Type viewModelType)
        {
            UpdateFunction = updateFunction;
            UpdateTask = new Task[1];
            ViewModelType = viewModelType;
        }

        /// <summary>
        /// A call made while an update is already running returns at once without invoking the
        /// callback. If the update throws, UpdateRunning is reset and the exception propagates.
        /// </summary>
        public async Task ReuqestUpdate(Action<object, Type> finishedCallback)
        {
            if (!UpdateRunning)
            {
                UpdateRunning = true;
                try
                {
                    await this.UpdateAsync();
                }
                finally
                {
                    UpdateRunning = false;
                }
                // The callback runs only after UpdateRunning is reset, so it may request another
                // update itself.
                finishedCallback(this.Model, this.ViewModelType);
            }
        }

        public Type ViewModelType { get; set; }

        public async Task UpdateAsync()
        {
            await UpdateFunction(this);
        }

    }
}

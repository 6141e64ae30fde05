// Replacement of MvvmCross (Android part): the view presenter — a view model is shown by starting the activity whose
// generic base names its type; closing finishes that activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        readonly Lazy<Dictionary<Type, Type>> views;
        readonly Context context;
        readonly Dictionary<Intent, IMvxViewModel> pending = new Dictionary<Intent, IMvxViewModel>();

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies, Context applicationContext)
        {
            context = applicationContext;
            views = new Lazy<Dictionary<Type, Type>>(() => androidViewAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t) && typeof(IMvxAndroidView).IsAssignableFrom(t))
                .SelectMany(t => ViewModelTypes(t).Select(vm => (vm, t)))
                .GroupBy(p => p.vm).ToDictionary(g => g.Key, g => g.First().t));
        }

        static IEnumerable<Type> ViewModelTypes(Type view)
        {
            for (var type = view; type != null; type = type.BaseType)
                if (type.IsGenericType)
                    foreach (var argument in type.GenericTypeArguments.Where(typeof(IMvxViewModel).IsAssignableFrom))
                        yield return argument;
        }

        public Task Show(MvxViewModelRequest request)
        {
            if (!views.Value.TryGetValue(request.ViewModelType, out var viewType))
                throw new KeyNotFoundException("View not found for " + request.ViewModelType.FullName);
            var intent = new Intent(context, viewType);
            // In this stub the view model instance is held in memory under the Intent object
            // itself, and nothing is put in the intent's extras, so only that same Intent instance
            // finds it later; MvvmCross instead caches the instance and writes its lookup key into
            // the intent's extras.
            lock (pending) pending[intent] = request.ViewModelInstance;
            context.StartActivity(intent);
            return Task.CompletedTask;
        }

        internal IMvxViewModel TakeViewModel(Intent intent)
        {
            lock (pending) return intent != null && pending.Remove(intent, out var viewModel) ? viewModel : null;
        }

        public Task Close(IMvxViewModel viewModel)
        {
            OnMainThread(() =>
            {
                foreach (var activity in Application.Activities.Where(a => (a as IMvxAndroidView)?.ViewModel == viewModel).ToList())
                    activity.Finish();
            });
            return Task.CompletedTask;
        }

        /// <summary>The app's ClearHistoryPresentationHint finishes every activity below the top one.</summary>
        public Task ChangePresentation(MvxPresentationHint hint)
        {
            if (hint.GetType().Name == "ClearHistoryPresentationHint")
                OnMainThread(() => Application.Activities.Take(Application.Activities.Count - 1).ToList().ForEach(a => a.Finish()));
            return Task.CompletedTask;
        }

        static void OnMainThread(Action action) => Mvx.IoCProvider.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
    }
}

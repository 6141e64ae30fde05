/*
 * Binds a value on a StringPickerState control in both directions. The base class writes source
 * values into the target property. Each ValueChanged event from the picker sends its NewVal back
 * to the source through FireValueChanged. The handler attached in the constructor is detached
 * again on dispose.
 */
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using Android.Widget;
using System.Reflection;

namespace Tortenix.Droid
{
    public class StringPickerStateSelectedIndexBinding : MvxPropertyInfoTargetBinding<Tortenix.Droid.Controls.StringPickerState>
    {
        public StringPickerStateSelectedIndexBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            View.ValueChanged += View_ValueChanged;
        }

        private void View_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            FireValueChanged(e.NewVal);
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                // Detached only when disposing explicitly, so the picker stops holding a reference
                // to this binding.
                View.ValueChanged -= View_ValueChanged;
            }
        }
    }
}

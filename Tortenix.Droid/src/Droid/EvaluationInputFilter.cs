/*
 * Acts as an Android input filter that keeps an edit field to whole numbers within a configured
 * range. FilterFormatted appends the typed text to the field's current text, parses the result,
 * and keeps the edit only when it lies between minValue and maxValue. Otherwise it replaces the
 * typed text with an empty string, which drops it. Any exception is recorded in taskResult and
 * passed to the resolved IExceptionHandler.
 */
using System;
using Android.Text;
using Java.Lang;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Services.Interfaces;
using MvvmCross;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Droid
{
    public class EvaluationInputFilter : Java.Lang.Object, IInputFilter
    {
        public EvaluationInputFilter()
        {

        }
        TaskResult<bool> taskResult = new TaskResult<bool>();
        private int minValue;
        private int maxValue;

        public EvaluationInputFilter(int minValue, int maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }
        /// <summary>
        /// Hands the collected error to IExceptionHandler, then starts a fresh TaskResult so the
        /// next failure is not reported together with this one.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            taskResult = new TaskResult<bool>();
        }


        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            try
            {
                string destText = dest.ToString();
                string sourceText = source.ToString();

                // An empty field always accepts its first characters, and deletions, which come
                // with an empty source, always pass.
                if (string.IsNullOrEmpty(sourceText) || string.IsNullOrEmpty(destText))
                    return null;// keep original

                // Once the field holds just 0, every further insert is rejected.
                if (destText.Equals("0"))
                    return new Java.Lang.String(string.Empty);

                var newVal = destText + sourceText;
                int input = 0;
                int.TryParse(newVal.Trim(), out input); // returns 0 if the input is not a valid number
                // Example with range 1 to 10: a field holding 1 plus a typed 5 gives 15, which is
                // above 10, so the 5 is dropped. A typed 0 gives 10, which is kept. Text that
                // fails to parse counts as 0.
                if (input >= this.minValue && input <= this.maxValue)
                    return null; // keep original
                else
                {
                    if (input < this.minValue)
                        return new Java.Lang.String(string.Empty);
                    else if (input > this.maxValue)
                        return new Java.Lang.String(string.Empty);
                }

            }
            catch (System.Exception exception)
            {
                // After the error is reported, null keeps the edit unchanged.
                taskResult.SetError(ErrorCode.ViewSpecificSupport, exception);
                TaskResultHandling();
                return null;
            }
            return new Java.Lang.String(string.Empty);

        }


    }
}

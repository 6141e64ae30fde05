/*
 * Messenger payload for sync progress that also keeps the running counts. The constructor fixes
 * MaxProgress and MaxSteps. Each IncreaseProgress call replaces Message and State and advances the
 * counters. Step and Progress start at 0 and have private setters, so the same instance carries
 * the totals across calls.
 */
using MvvmCross.Plugin.Messenger;
using System;

namespace Tortenix.Core.Services.Messages
{
    public class SyncProgressChanged : MvxMessage
    {
        private double step;
        /// <summary>
        /// The -1 initializer is always overwritten, because the constructor assigns its int
        /// maxSteps argument, widened to double.
        /// </summary>
        private double maxSteps = -1;

        public string Message { get; set; }

        public string State { get; set; }

        public double Step
        {
            get { return step; }
            private set { step = value; }
        }

        public double Progress { get; private set; }

        public double MaxProgress { get; set; }

        public bool IsIntermediateStep { get; set; }

        public double MaxSteps
        {
            get { return maxSteps; }
            set { maxSteps = value; }
        }

        public SyncProgressChanged(object sender, double maxProgress, int maxSteps) : base(sender)

        {
            MaxProgress = maxProgress;
            this.maxSteps = maxSteps;
        }

        /// <summary>
        /// Progress rises by one on every call, Step only when nextStep is true. For example, calls
        /// with nextStep true, false, true leave Step at 2 and Progress at 3. State becomes "" when
        /// omitted. Neither counter is compared with MaxSteps or MaxProgress.
        /// </summary>
        public void IncreaseProgress(string message, bool nextStep = true, string state = "")
        {
            Message = message;
            State = state;
            if (nextStep)
            {
                Step++;
            }

            Progress++;
        }
    }
}

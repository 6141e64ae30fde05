/*
 * A spinner entry that also carries an OptionenWeb row; setting Option always raises a change,
 * even when the value is the same.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.ViewModels
{
    public class OptionViewModel : SpinnerViewModel
    {
        private OptionenWeb option;

        public OptionenWeb Option
        {
            get
            {
                return option;
            }

            set
            {
                option = value;
                RaisePropertyChanged(() => Option);
            }
        }
    }
}

/*
 * Searchable list of question view models, plus the Pk record they belong to.
 */
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class QuestionListModel : SearchableModel<BaseQuestionViewModel>
    {
        public Pk Pk { get; set; }
    }
}

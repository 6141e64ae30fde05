/*
 * Wraps the single question view model that a detail screen shows.
 */
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class QuestionDetailModel 
    {
        public BaseQuestionViewModel QuestionViewModel { get; set; }
    }
}

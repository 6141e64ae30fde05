/*
 * Holds the question view models shown together in one detail container.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class QuestionDetailContainerModel
    {
        public List<BaseQuestionViewModel> Questions { get; set; }
    }
}

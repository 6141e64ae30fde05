/*
 * IdPk selects the checklist to load. PkIdServer and the template name form the page title.
 */
namespace Tortenix.Core.ViewModels
{
    public class QuestionListModelParameter
    {
        public int IdPk { get; set; }
        public int PkIdServer { get; set; }

        public string ChecklistTemplateName { get; set; }
    }
}

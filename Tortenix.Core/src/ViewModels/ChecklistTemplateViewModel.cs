/*
 * Presents a checklist template as a list row. The first row shows the model's description, the
 * second joins test type and department (e.g. "Audit" and "Kitchen" give "Audit, Kitchen"), and a
 * search key is built from those fields plus the ID.
 */
namespace Tortenix.Core.ViewModels
{
	public class ChecklistTemplateViewModel : BaseListItemViewModel<Models.ChecklistTemplateModel>
	{
		private string firstRow;
		private string secondRow;

        public string FirstRow
		{
            get
            {
                return Model.Description;
            }

            set
			{
				if (firstRow == null || !firstRow.Equals(value))
				{
					firstRow = value;
					RaisePropertyChanged(() => FirstRow);
				}
			}
		}

		public string SecondRow 
		{
            get
            {
                return Model.TestType + ", " + Model.Department;
            }

            set
			{
				if (secondRow == null || !secondRow.Equals(value))
				{
					secondRow = value;
					RaisePropertyChanged(() => SecondRow);
				}
			}
		}

		public ChecklistTemplateViewModel()
		{
			
		}

		/// <summary>
		/// Department, Description and TestType are trimmed, so each must be non-null; the ID is
		/// turned into text before the four values go to the search service.
		/// </summary>
		public override string GetSearchKey()
		{
            return SearchService.CreateSearchKey(new string[] {
                Model.Department.Trim(),
                Model.Description.Trim(),
                $"{Model.ID}",
                Model.TestType.Trim()
            }, false);
		}
	}
}

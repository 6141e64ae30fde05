/*
 * Pairs a new Pk with a list of checklist template models; both start null.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;

namespace Tortenix.Services.DataService
{
    public class CreateChecklistData
    {
        public Pk NewPk { get; set; }

        public List<ChecklistTemplateModel> Templates { get; set; }
    }
}

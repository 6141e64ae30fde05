/*
 * Describes one checklist template: its ID, description, department and test type, plus the Ck
 * header record.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class ChecklistTemplateModel
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public string TestType { get; set; }
        public Ck ChecklistHeader { get; set; }
    }
}

/*
 * Choices offered when a checklist is created: the inspectors as Rv records, and two separate
 * OptionenWeb lists, one for profiles and one for option profiles.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class CreateChecklistModel
    {
        public List<Rv> Inspectors { get; set; }
        public List<OptionenWeb> Profiles { get; set; }

        public List<OptionenWeb> OptionProfiles { get; set; }
    }
}

/*
 * Plain data holder with status and error texts, an untyped Data payload, output and template
 * file-name lists, mail fields and two flags. Unset strings and lists stay null, the int stays 0
 * and the bools stay false.
 */
using System.Collections.Generic;

namespace Tortenix.Core.Services
{
    public class ReportResultData
    {
        public string Status { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorType { get; set; }

        public string ErrorName { get; set; }

        /// <summary>
        /// Typed as object, so readers must cast Data to whatever type the producer stored.
        /// </summary>
        public object Data { get; set; }

        public List<string> OutputFileName { get; set; }

        public string Type { get; set; }

        public int IdOptionenWeb { get; set; }

        public bool PruefBerichtSendMail { get; set; }

        public string EMailAdressen { get; set; }

        public string EMailFrom { get; set; }

        public string EMailBcc { get; set; }

        public string EMailBody { get; set; }

        public string EMailBetreff { get; set; }

        public bool SortZuerstNeuestePrueflistennummer { get; set; }

        public bool DeckblattUndPruefberichtZusammenfassen { get; set; }

        public List<string> TemplateFileName { get; set; }
    }
}

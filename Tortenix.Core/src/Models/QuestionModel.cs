/*
 * Holds what a question screen needs: dynamically typed captions, the option switches, the Pl and
 * Pk records, flags for text modules and history, and the audit tracker entries.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class QuestionModel
    {
        public dynamic Captions { get; set; }
        public QuestionOptions Options { get; set; }
        public Pl Pl { get; set; }
        public Pk Pk { get; set; }
        public bool HasTextModules { get; set; }
        public bool HasHistory { get; set; }
        /// <summary>
        /// Elements are typed dynamic, so member access is only checked at runtime.
        /// </summary>
        public List<dynamic> AuditTrackers { get; set; }
    }
}

/*
 * Describes one checklist together with the store it belongs to. The store is given as plain
 * strings: ID, description, city and street. The checklist part holds its test date, ID, state
 * text, template, test type and server ID. The full Pk record and the available St states are
 * carried alongside.
 */
using System;
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class ChecklistDescriptionModel
    {
        public string StoreID { get; set; }
        public string StoreDescription { get; set; }
        public string StoreCity { get; set; }
        public string StoreStreet { get; set; }
        public DateTime ChecklistTestDate { get; set; }
        public int ChecklistID { get; set; }
        public string CheckListState { get; set; }
        /// <summary>
        /// Held as an int, not as image data.
        /// </summary>
        public int CheckListInfoImage { get; set; }
        public string Template { get; set; }
        public string TestType { get; set; }
        public int IdServer { get; set; }
        public Pk Pk { get; set; }
        public List<St> States { get; set; }
    }
}

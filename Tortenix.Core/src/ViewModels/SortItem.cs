/*
 * Holds one sort option for lists: its sort key, caption and description, with SortTypes listing
 * the available keys.
 */
using System;

namespace Tortenix.Core.ViewModels
{
    public class SortItem : BaseViewModel<object>
    {
        public SortTypes SortType { get; set; }
        public String Caption { get; set; }
        public String Description { get; set; }

        /// <summary>
        /// Eight keys, from checklist number to test type.
        /// </summary>
        public enum SortTypes
        {
            CHECKLIST_NUMBER,
            STORE_NUMBER,
            STORE_DESCRIPTION,
            STORE_CITY,
            STORE_STREET,
            TEMPLATE,
            DATETIME,
            TESTTYPE,
        };
    }
}

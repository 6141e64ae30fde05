/*
 * A plain data holder for one menu option: its OptionType, a title, an Action and an ICommand to
 * run, and flags for whether it is active and which selections it applies to. No member has logic,
 * so a new instance has Type SEND, Id 0, false flags and null references.
 */
using System;
using System.Windows.Input;

namespace Tortenix.Core
{
    public class MenuItemModel
    {
        public enum OptionType
        {
            SEND,
            DELETE,
            REPORT,
            STATE,
            DETAIL,
            FIELDS,
            LOAD_HISTORY,
            SHOW_HISTORY,
            SORT,
            COMMENT,
            SIGNATURE
        }

        public OptionType Type { get; set; }
        public string Title       { get; set; }
        public Action Action         { get; set; }
        public ICommand Command    { get; set; }

        public bool Active      { get; set; }

        public bool MultiSelect { get; set; }
        public bool SingleSelect { get; set; }
        public bool HistorySelect { get; set; }
        public bool WriteProtectSelect { get; set; }
        public int Id { get; set; }

        public MenuItemModel()
        {
        }
    }
}

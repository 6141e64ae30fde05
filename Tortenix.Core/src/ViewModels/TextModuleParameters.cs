/*
 * Carries the question id and close-after-pick flag into the text-module list.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.ViewModels
{
    public class TextModuleParameters
    {
        public int IdFr { get; set; }
        public bool bTextbausteineNachAuswahlSchliessen { get; set; }
    }
}

/*
 * Wraps one Tb text module together with the flag that closes the selection after a choice.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class TextModuleModel
    {
        public Tb Tb { get; set; }
        public bool TextbausteineNachAuswahlSchliessen { get; set; }
    }
}

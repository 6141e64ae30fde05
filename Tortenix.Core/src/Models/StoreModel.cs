/*
 * Pairs a store record with its distance, which is a public field rather than a property.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class StoreModel
    { 
        public Fi Store { get; set; }
        public double distance;
    }
}

/*
 * A string key paired with an int value.
 */
namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class SimpleKeyValueWithStringKey
    {
        public string Key { get; set; }
        public int Value { get; set; }
    }
}

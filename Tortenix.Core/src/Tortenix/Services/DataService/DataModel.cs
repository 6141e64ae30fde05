/*
 * An empty class with only a parameterless constructor.
 */
namespace Tortenix.Services.DataService
{
    public class DataModel
    {
        public DataModel()
        {

        }
    }
}

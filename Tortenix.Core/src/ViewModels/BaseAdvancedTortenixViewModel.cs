/*
 * Init deserializes a JSON string into the TInit parameter type and passes the result to the
 * subclass's RealInit.
 */
using Newtonsoft.Json;

namespace Tortenix.Core.ViewModels
{
    public abstract class BaseAdvancedTortenixViewModel<TModel, TInit> : BaseTortenixViewModel<TModel, TInit> where TModel : class
    {
        public void Init(string parameter)
        {
            TInit parameters = JsonConvert.DeserializeObject<TInit>(parameter);
            RealInit(parameters);
        }

        protected abstract void RealInit(TInit parameter);

    }
}

using Newtonsoft.Json;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Typed reference to a model. Only RefId is saved; Ref is attached again from the registered
    /// models when a command runs or the referenced model is loaded.
    /// </summary>
    public class ModelRef<T> : ModelRef where T : Model
    {
        public ModelRef()
        {
        }

        public ModelRef(T obj) : base(obj)
        {
        }

        /// <summary>
        /// Null until a model is attached.
        /// </summary>
        [JsonIgnore]
        public T Ref
        {
            get { return (T)_object; }
        }
    }
}

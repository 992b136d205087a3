using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
	/// <summary>
	/// Storage behind Lazy instances: a deferred value plus its metadata instance.
	/// </summary>
	class ValueWithMetadata
	{
        IInstance _value;
        InstanceLoader _loader;
        public IInstance Metadata;

        /// <summary>
        /// The loader runs on first read and its result is cached. A null result is not cached, so
        /// the loader runs again next time.
        /// </summary>
        public IInstance Value
        {
            get{
                if (_value != null)
                    return _value;
                return _value = _loader();               
            }
        }

        public ValueWithMetadata(InstanceLoader loader)
        {
            this._loader = loader;            
        }

		
	}
}

using System;
using System.Runtime.InteropServices;

namespace EnvDTE
{
    /// <summary>
    /// Base of the event providers named by the [ComEventInterface] of the event interfaces. The
    /// runtime constructs a provider with the COM object whose event interface is subscribed to,
    /// and hands it each add and remove. The provider connects the handler to the object's
    /// connection point for <typeparamref name="TSource"/>, at the DispId that the source
    /// dispinterface declares for the event's method. Managed implementations of the event
    /// interfaces (the Visual Studio stand-in) are called directly and never reach a provider.
    /// </summary>
    /// <typeparam name="TSource">The library's source dispinterface of the events.</typeparam>
    internal abstract class ComEventProvider<TSource>
    {
        private readonly object _source;

        protected ComEventProvider(object source)
        {
            _source = source;
        }

        protected void Combine(string eventName, Delegate handler)
        {
            ComEventsHelper.Combine(_source, typeof(TSource).GUID, dispId(eventName), handler);
        }

        protected void Remove(string eventName, Delegate handler)
        {
            ComEventsHelper.Remove(_source, typeof(TSource).GUID, dispId(eventName), handler);
        }

        private static int dispId(string eventName)
        {
            var method = typeof(TSource).GetMethod(eventName);
            return ((DispIdAttribute)Attribute.GetCustomAttribute(method, typeof(DispIdAttribute))).Value;
        }
    }
}

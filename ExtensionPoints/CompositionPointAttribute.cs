using System;

namespace MEFEditor
{
    /// <summary>
    /// Marks a method as a composition point: the editor interprets its body and shows the
    /// composition it makes. The arguments are the values passed to the method's parameters; the
    /// editor reads them from the code, not from this object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class CompositionPointAttribute : Attribute
    {
        /// <summary>
        /// Creates the attribute with the arguments that the composition point is called with.
        /// </summary>
        /// <param name="arguments">Arguments of the composition point method.</param>
        public CompositionPointAttribute(params object[] arguments)
        {
        }
    }
}

using System;

namespace MEFEditor.Main
{
    /// <summary>
    /// Thrown when a type name written in source code cannot be resolved to a full type name.
    /// </summary>
    public class UnresolvedTypeException : Exception
    {
        public UnresolvedTypeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a type inherits, directly or through its ancestors, from itself.
    /// </summary>
    public class CircularInheritanceException : Exception
    {
        public CircularInheritanceException(string typeName, string baseTypeName)
            : base(string.Format("Type {0} has circular inheritance through base type {1}", typeName, baseTypeName))
        {
        }
    }

    /// <summary>
    /// Thrown when an interpretation makes more calls than its limit allows.
    /// </summary>
    public class CallLimitReachedException : Exception
    {
        public CallLimitReachedException()
            : base("Interpretation exceeded the limit of method calls")
        {
        }
    }

    /// <summary>
    /// Thrown when an interpretation creates more instances than its limit allows.
    /// </summary>
    public class InstanceLimitReachedException : Exception
    {
        public InstanceLimitReachedException()
            : base("Interpretation exceeded the limit of created instances")
        {
        }
    }
}

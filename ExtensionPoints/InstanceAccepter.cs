namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Accepts a dropped instance by writing a new call <c>owner.methodName(accepted)</c>.
    /// </summary>
    public class InstanceAccepter : IInstanceAccepter
    {
        private readonly IInstance _owner;
        private readonly string _methodName;

        /// <summary>
        /// Creates the accepter.
        /// </summary>
        /// <param name="owner">Instance whose method takes the accepted instance.</param>
        /// <param name="methodName">Name of the called method.</param>
        public InstanceAccepter(IInstance owner, string methodName)
        {
            _owner = owner;
            _methodName = methodName;
        }

        /// <summary>
        /// Writes the call as a new line of a method where variables hold both instances, at the
        /// first line where both are assigned.
        /// </summary>
        /// <returns>The transformation, or null when no method has variables of both instances.</returns>
        public IEditTransformation Accept(IInstance instance, IEditTransformation origTransformation)
        {
            IInterpretingInfo interpretingInfo = _owner.InterpretingInfo;
            if (interpretingInfo == null)
                return null;

            foreach (IInterpretedMethod method in interpretingInfo.GetMethods(_owner))
                foreach (IInstanceScope ownerScope in method.GetScopes(_owner))
                    foreach (IInstanceScope acceptedScope in method.GetScopes(instance))
                    {
                        IEditTransformation result = write(ownerScope, acceptedScope, origTransformation);
                        if (result != null)
                            return result;
                    }
            return null;
        }

        /// <summary>
        /// Writes the call behind the later start of the scopes, if both scopes last till there.
        /// </summary>
        private IEditTransformation write(IInstanceScope ownerScope, IInstanceScope acceptedScope, IEditTransformation t)
        {
            IInterpretedLine ownerStart = ownerScope.GetStart(t);
            IInterpretedLine acceptedStart = acceptedScope.GetStart(t);
            if (ownerStart == null || acceptedStart == null)
                return null;
            IInterpretedLine line = StandardEditations.IsLEQ(ownerStart, acceptedStart, t) ? acceptedStart : ownerStart;
            if (!lastsTill(ownerScope, line, t) || !lastsTill(acceptedScope, line, t))
                return null;

            IInterpretedLine next = line.GetNext(t);
            IPosition position = next != null && ReferenceEquals(next.ContainingMethod, line.ContainingMethod)
                ? next.GetStart(t)
                : line.GetEnd(t);
            if (position == null)
                return null;

            ILanguageDefinition language = position.Language;
            object call = language.Call(ownerScope.VariableName, _methodName, acceptedScope.VariableName);
            return StandardTransformations.Write(position, t, language.Line(call));
        }

        private static bool lastsTill(IInstanceScope scope, IInterpretedLine line, IEditTransformation t)
        {
            IInterpretedLine end = scope.GetEnd(t);
            return end == null || StandardEditations.IsLEQ(line, end, t);
        }
    }
}

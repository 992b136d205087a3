using System.Collections.Generic;
using MEFEditor.CodeDom;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Editing steps built on <see cref="StandardTransformations"/>.
    /// </summary>
    public static class StandardEditations
    {
        /// <summary>
        /// Removes the provider's code. A provider that is not optional can't go alone: its parent
        /// goes instead, up to an optional provider or the root. The removed provider's children go
        /// with it.
        /// </summary>
        /// <returns>The transformation and every removed provider; none when the code is already gone.</returns>
        public static IRemovingProtocol Remove(IRemoveProvider provider, IEditTransformation origTransformation)
        {
            IRemoveProvider removed = provider;
            while (!removed.IsOptional && removed.Parent != null)
                removed = removed.Parent;

            var removedProviders = new List<IRemoveProvider>();
            IPosition from = origTransformation.Map(removed.RemStart);
            IPosition to = origTransformation.Map(removed.RemEnd);
            if (from == null || to == null || to.Offset <= from.Offset)
                return new RemovingProtocol(origTransformation, removedProviders);

            addWithChildren(removed, removedProviders);
            return new RemovingProtocol(StandardTransformations.Remove(from, to, origTransformation), removedProviders);
        }

        /// <summary>
        /// Determines whether <paramref name="line1"/> is not behind <paramref name="line2"/> in the
        /// code after the transformation. Lines of one source compare by position, others by the
        /// order in which they ran. A missing first line comes before everything.
        /// </summary>
        public static bool IsLEQ(IInterpretedLine line1, IInterpretedLine line2, IEditTransformation transformation)
        {
            if (line1 == null)
                return true;
            if (line2 == null)
                return false;
            if (ReferenceEquals(line1, line2))
                return true;

            IPosition start1 = line1.GetStart(transformation);
            IPosition start2 = line2.GetStart(transformation);
            if (start1 != null && start2 != null && ChainedTransformation.SameSource(start1, start2))
                return start1.Offset <= start2.Offset;
            return line1.Index <= line2.Index;
        }

        /// <summary>
        /// A variable through which the instance can be used at the line. When the instance gets
        /// into a variable only behind the line, the result's transformation moves the line behind
        /// that assignment.
        /// </summary>
        /// <returns>The variable's scope and the transformation, or null when no variable of the
        /// line's method holds the instance.</returns>
        public static LineInScopeResult GetLineInScope(IInstance instance, IInterpretedLine line, IEditTransformation transformation)
        {
            if (instance == null || line == null)
                return null;

            IInstanceScope laterScope = null;
            IInterpretedLine laterStart = null;
            foreach (IInstanceScope scope in line.ContainingMethod.GetScopes(instance))
            {
                IInterpretedLine start = scope.GetStart(transformation);
                IInterpretedLine end = scope.GetEnd(transformation);
                if (start == null)
                    continue;

                if (!IsLEQ(line, start, transformation))
                {
                    if (end == null || IsLEQ(line, end, transformation))
                        return new LineInScopeResult(transformation, scope);
                }
                else if (laterScope == null)
                {
                    laterScope = scope;
                    laterStart = start;
                }
            }

            if (laterScope == null)
                return null;
            return new LineInScopeResult(StandardTransformations.GetShifting(line, laterStart, transformation), laterScope);
        }

        private static void addWithChildren(IRemoveProvider provider, List<IRemoveProvider> result)
        {
            result.Add(provider);
            IRemoveProvider[] children = provider.Children;
            if (children == null)
                return;
            foreach (IRemoveProvider child in children)
                addWithChildren(child, result);
        }

        /// <summary>
        /// Result of <see cref="Remove"/>.
        /// </summary>
        private class RemovingProtocol : IRemovingProtocol
        {
            public RemovingProtocol(IEditTransformation removeTransformation, IEnumerable<IRemoveProvider> removedProviders)
            {
                RemoveTransformation = removeTransformation;
                RemovedProviders = removedProviders;
            }

            public IEditTransformation RemoveTransformation { get; private set; }

            public IEnumerable<IRemoveProvider> RemovedProviders { get; private set; }
        }
    }
}

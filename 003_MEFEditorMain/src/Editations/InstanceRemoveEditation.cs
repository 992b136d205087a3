using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.Linq;

namespace MEFEditor.Main.Editations
{
    /// <summary>
    /// Remove menu action collecting remove providers from lines of one method; when inactive it
    /// collects nothing more.
    /// </summary>
    class InstanceRemoveEditation : IEditation
    {
        bool _isActive = true;

        HashSet<IRemoveProvider> _remProviders =
            new HashSet<IRemoveProvider>();

        public readonly IInterpretedMethod RemoveScopeMethod;

        public bool IsActive{get { return _isActive; } }

        public string MenuEntry { get { return "Remove"; } }

        public InstanceRemoveEditation(IInterpretedMethod removeScopeMethod)
        {
            RemoveScopeMethod = removeScopeMethod;
        }

        public void AddRemovingProvider(IRemoveProvider provider, IInterpretedLine affectedLine)
        {
            if (!IsActive)
                return;

            // Providers reported from lines of any other method are ignored.
            if (affectedLine.ContainingMethod != RemoveScopeMethod)
                return;

            if (provider == null)
                return;

            _remProviders.Add(provider);
        }


        /// <summary>
        /// Each removal builds on the previous transformation, so later removals see earlier ones.
        /// </summary>
        public IEditTransformation MakeTransformation(IEditTransformation origTransf)
        {
            IEditTransformation toRet = origTransf;
            List<AfterRemove> afterRemoves = new List<AfterRemove>();
            List<IRemoveProvider> providersDone = new List<IRemoveProvider>();
            // for each registered provider
            foreach (IRemoveProvider remProvider in _remProviders)
            {
                // computes remove protocol
                IRemovingProtocol protocol = StandardEditations.Remove(remProvider, toRet);
                // gathers remove processors of the providers that no earlier removal took
                afterRemoves.AddRange(getAfterRemove(protocol, providersDone));
                // The after-remove steps run only after all removals, and see every removed
                // provider.
                providersDone.AddRange(protocol.RemovedProviders);
                toRet = protocol.RemoveTransformation;
            }

            // applies remove processors
            foreach (var afterRemove in afterRemoves)
                toRet = afterRemove(toRet, providersDone);

            return toRet;

        }

        /// <summary>
        /// Gathers all non-null after removes from given protocol, but none of the providers
        /// already done: a removal reports again the providers it takes along, though an earlier
        /// removal took them.
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="providersDone">providers removed by the earlier removals</param>
        /// <returns></returns>
        private IEnumerable<AfterRemove> getAfterRemove(IRemovingProtocol protocol, List<IRemoveProvider> providersDone)
        {
            List<AfterRemove> processors = new List<AfterRemove>();
            foreach (var provider in protocol.RemovedProviders)
            {
                if (provider.AfterRemove == null || providersDone.Contains(provider))
                    continue;

                processors.Add(provider.AfterRemove);
            }
            return processors;

        }

        public void Deactivate()
        {
            _isActive = false;
        }

    }
}

/*
 * Holds the editing state of one Instance: its children with their remove providers, accepters
 * keyed by type name, collected editations and the line of its last modification. Adding or
 * removing a child also updates the owning instance's execution data. GetEditations freezes the
 * collection: its first call appends the shared remove editation, caches an array and drops the
 * list, so AddEditation must be called before it. Accept and ExcludeChild turn registered
 * accepters and remove providers into edit transformations, returning null when nothing matches.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Highlighting;
using MEFEditor.Main.ObjectModel;
using System.Collections.Generic;

namespace MEFEditor.Main.Editations
{
    internal class InstanceEditations : IEditations
    {
        private Instance _thisObj;

        public IPosition CreationPosition{ get; private set; }

        #region Editations

        private Dictionary<IInstance, IRemoveProvider> _children = new Dictionary<IInstance, IRemoveProvider>();
        private Dictionary<string, IInstanceAccepter> _typeAccepters = new Dictionary<string, IInstanceAccepter>();
        private List<IEditation> _editations = new List<IEditation>();
        private IEditation[] _editArray = null;

        /// <summary>
        /// Created on the first AddRemoveProvider call with that line's containing method, then
        /// shared by every later provider.
        /// </summary>
        private InstanceRemoveEditation _remEdit = null;

        private IInterpretedLine _lastEdit = null;
        #endregion

        public InstanceEditations(Instance thisObj)
        {
            _thisObj = thisObj;
        }

        public void SetCreationPosition(IPosition position)
        {
            // Only the first position is kept; later calls are ignored.
            if (CreationPosition == null)
                CreationPosition = position;
        }

        public void AddChild(IInstance child, IRemoveProvider removeProvider)
        { 
            // The indexer replaces the provider when the same child is added again instead of
            // throwing.
            _children[child] = removeProvider;
            _thisObj.CCData.ExecutionData.AddChild(_thisObj, child);
        }

        public void RemoveChild(IInstance child)
        {
            _children.Remove(child);
            _thisObj.CCData.ExecutionData.RemoveChild(_thisObj, child);
        }
        
        public void AddInstanceAccepter(string acceptedType, IInstanceAccepter accepter)
        {
            // Dictionary.Add throws ArgumentException if an accepter for the same type name is
            // already registered.
            _typeAccepters.Add(acceptedType, accepter);
        }

        public void RemoveAccepter(string acceptedType)
        {
            _typeAccepters.Remove(acceptedType);
        }

        public void AddRemoveProvider(IRemoveProvider removeProvider, IInterpretedLine currentLine)
        {
            // A starting instance never receives a remove editation, so its providers are
            // discarded.
            if (_thisObj.IsStartingInstance)
                return;

            if (_remEdit == null)
                _remEdit = new InstanceRemoveEditation(currentLine.ContainingMethod);

            _remEdit.AddRemovingProvider(removeProvider, currentLine);
        }

        public void DisallowRemove()
        {
            // Requires that AddRemoveProvider already created the remove editation; otherwise
            // _remEdit is null here.
            _remEdit.Deactivate();
        }

        public IEditTransformation ExcludeChild(IInstance excludedChild, IEditTransformation origTransformation)
        {
            IRemoveProvider remProvider;
            // An unknown child, or one registered with a null provider, yields null instead of a
            // transformation.
            if (_children.TryGetValue(excludedChild, out remProvider) && remProvider != null)
                return StandardEditations.Remove(remProvider, origTransformation).RemoveTransformation;
            else return null;
        }

        public IEditTransformation Accept(IInstance acceptedInst, IEditTransformation origTransformation)
        {
            IType type = acceptedInst.CreationType;
            IInstanceAccepter typeAccepter = null;
            // The lambda writes typeAccepter on every lookup, so when ForEachBaseType reports a
            // hit the accepter used is the one from the last lookup it made.
            if (type.ForEachBaseType((fullname) => _typeAccepters.TryGetValue(fullname, out typeAccepter)))
                return typeAccepter.Accept(acceptedInst, origTransformation);
            
            return null;
        }

        public void AddEditation(IEditation editation)
        {
            _editations.Add(editation);
        }

        public IEditation[] GetEditations()
        {
            if (_editArray == null)
            {
                // The remove editation always goes last in the frozen array.
                if (_remEdit != null) _editations.Add(_remEdit);
                _editArray = _editations.ToArray();
                _editations = null;
            }
            return _editArray;
        }

        public void SetLastModification(IInterpretedLine line)
        {
            _lastEdit = line;
        }

        public IInterpretedLine GetLastModification(IEditTransformation origTransformation)
        {
            IInterpretedLine result = _lastEdit;

            foreach (IInstance child in _children.Keys)
            {
                // Recurses through the whole child tree, keeping the later of the current result
                // and each child's last line as ordered by GetMax under the given transformation.
                result = child.Editations.GetLastModification(origTransformation).GetMax(result, origTransformation);
            }
            return result;
        }
    }
}

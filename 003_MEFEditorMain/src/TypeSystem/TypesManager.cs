/*
 * Builds the types of one assembly on first request and keeps them until their definitions or
 * dependencies change. FindType returns a cached type or builds one from the definition registered
 * for the name's generic signature, then registers it under its full name, its alias and its
 * signature. Removal by signature, by ticket or by a changed dependency unregisters those entries
 * and raises TypeRemoved. When tickets are enabled, definition requests are answered by a
 * TicketsManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EnvDTE;
using MEFEditor.Main.TypeSystem.Internals;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.Main.Tools;
using MEFEditor.Main.DependencyHandling;

namespace MEFEditor.Main.TypeSystem
{
    class TypesManager
    {
        #region Private members

        /// <summary>
        /// Keyed by both full name and alias, so one type can occupy two entries.
        /// </summary>
        Dictionary<string, InternalType> _types = new Dictionary<string, InternalType>();

        /// <summary>
        /// Groups built types by generic signature so that removeSignature can drop all of them
        /// together.
        /// </summary>
        MultiDictionary<string, InternalType> _sigToTypes = new MultiDictionary<string, InternalType>();

        IAssembly _assembly;

        DefinitionsManager _defMan;

        TicketsManager _ticketMan;

        bool _supportTickets;

        #endregion

        #region events

        public event TypeEvent TypeRemoved;

        public event TypeEvent TypeBuilded;
        #endregion
        #region Public section

        public TypesManager(IAssembly parentAssembly, bool supportTickets)
        {
            _assembly = parentAssembly;
            _supportTickets = supportTickets;
            _defMan = new DefinitionsManager(this);
            // Signature invalidations raised by the definition manager flow into removeSignature,
            // which drops the built types as well.
            _defMan.SignatureInvalidation += removeSignature;
            if (_supportTickets)
            {
                _ticketMan = new TicketsManager();
                _defMan.DefinitionRequest += _ticketMan.GetDefinition;
            }
        }

        public InternalType FindType(string fullname)
        {
            InternalType type;
            if (_types.TryGetValue(fullname, out type))
                return type;
            else
                return createIfLazy(fullname);
        }

        public string GetRawname(string signature)
        {
            return _defMan.GetRawname(signature);
        }

        public void AddTicket(TypeTicket ticket)
        {
            if (!_supportTickets) throw new NotSupportedException("Adding tickets is not supported in this manager");
            _ticketMan.SetTicket(ticket);
            DependencyManager.OnAdd(ticket.Rawname);
        }

        public void RemoveTicket(string rawname)
        {
            if (!_supportTickets) throw new NotSupportedException("Removing tickets is not supported in this manager");
            // Tickets are keyed by signature, so the raw name is reduced to its signature first.
            // Removing the signature then drops its definitions and built types.
            string sig = GenericInfo.GetSignature(rawname);
            _ticketMan.RemoveTicket(sig);
            removeSignature(sig);
        }

        internal void AddDefinition(ITypeDefinition definition)
        {
            _defMan.AddDefinition(definition);
        }

        #endregion

        InternalType createIfLazy(string fullname)
        {
            string sig = GenericInfo.GetSignature(fullname);
            ITypeDefinition typeDefinition = _defMan.GetDefinition(sig);
            if (typeDefinition == null)
                return null;

            var info = TypeSystemInfo.Create(_assembly, fullname);
            if (info == null)
            {
                Log.Warning("Building Generic info from {0} hasn't suceeded", fullname);
                return null;
            }

            InternalType type = new InternalType(_assembly, typeDefinition, info);
            Debug.Assert(type.FullName == fullname || type.Alias == fullname);
            // The type is registered before BuildType, so a lookup of the same name during
            // building finds this instance. Dictionary.Add throws if a name is already present.
            _types.Add(type.FullName, type);
            _sigToTypes.Add(sig, new InternalType[] { type });
            if (type.Alias != null) _types.Add(type.Alias, type);

            // If BuildType throws, the finally block unregisters the half-built type and the
            // exception still propagates to the caller.
            bool failed = true;
            try
            {
                type.BuildType();
                failed = false;
                
            }
            finally
            {
                if (failed)
                    removeInternalType(type);
            }

            TypeLoadingConnector connector = new TypeLoadingConnector(type);
            // A failed preload also unregisters the type and returns null, as a missing definition
            // does.
            if (!typeDefinition.PreloadRoutines(connector, _assembly))
            {
                Log.Error("Preload routines failed for type {0}", type.FullName);
                removeInternalType(type);
                return null;
            }

            hookTypeDependencies(type);
            if (TypeBuilded != null)
                TypeBuilded(type);

            return type;
        }
        
        private void hookTypeDependencies(InternalType type)
        {
            // Whenever any of the type's dependencies changes, onInternalTypeDeps runs for this
            // type.
            DependencyManager.Add(()=>onInternalTypeDeps(type), type.Dependencies);
        }

        private void onInternalTypeDeps(InternalType type)
        { 
            // Skips a type that has already been removed, for example by an earlier signature
            // removal, so its removal and notifications are not repeated.
            if (!_types.ContainsKey(type.FullName))
                return;
            
            removeInternalType(type);
            // Dependents keyed by the signature or by the alias are told that the type changed.
            DependencyManager.OnChange(GenericInfo.GetSignature(type.FullName));
            if (type.Alias != null) DependencyManager.OnChange(type.Alias);
        }

        void removeSignature(string signature)
        {
            _defMan.RemoveSignature(signature);

            List<InternalType> internalTypes = _sigToTypes.Get(signature);
            
            // A signature with no built types returns here without calling OnRemove, although its
            // definitions were already dropped.
            if (internalTypes == null)
                return;
            
            _sigToTypes.Remove(signature);
            foreach (var t in internalTypes)
                removeInternalType(t);
            
            DependencyManager.OnRemove(signature);
        }

        void removeInternalType(InternalType type)
        {
            _types.Remove(type.FullName);
            // Absent when removeSignature already dropped the signature's whole list.
            var sigTypes = _sigToTypes.Get(GenericInfo.GetSignature(type.FullName));
            if (sigTypes != null)
                sigTypes.Remove(type);
            if (type.Alias != null)
                _types.Remove(type.Alias);
            if (TypeRemoved != null)
                TypeRemoved(type);
        }
        
    }
}

/*
 * Collects a type's methods while the type is being built and exposes them as arrays once frozen.
 * AddMethods sorts methods into a virtual or a normal set by their IsVirtual flag,
 * AddMustImplement gathers method infos, and AddLinks records pairs of method info and method; all
 * three throw NotSupportedException after Freeze. Freeze must be called before the array
 * properties are read, since they stay null until then.
 */
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary>
    /// Inheritance info that has a direct access to methods.
    /// </summary>
    internal class InheritanceInfo
    {
        public InternalMethod[] NormalMethods { get; private set; }
        public InternalMethodInfo[] MustImplementMethods { get; private set; }
        public InternalMethod[] VirtualMethods { get; private set; }
    
        public void AddMethods( IEnumerable<InternalMethod> methods )
        {
            if( _frozen ) throw new System.NotSupportedException( "cannot add methods when frozen" );
            // The sets collapse duplicates, so adding the same method twice keeps one entry.
            foreach( var method in methods )
                if( method.MethodInfo.IsVirtual )
                    _virtual.Add( method );
                else _normal.Add( method );
        }
        public void AddMustImplement( IEnumerable<InternalMethodInfo> methods )
        {
            if( _frozen ) throw new System.NotSupportedException( "cannot add methods when frozen" );
            foreach( var method in methods )
                _mustImplement.Add( method );
        }
        public void Freeze()
        {
            // A second call returns at once, so the arrays are not rebuilt.
            if( _frozen ) return;
            _frozen = true;
            MustImplementMethods = _mustImplement.ToArray();
            NormalMethods = _normal.ToArray();
            VirtualMethods = _virtual.ToArray();
        }

        internal void AddLinks( Dictionary<IMethodInfo,IMethod> links )
        {
            if( _frozen ) throw new System.NotSupportedException( "cannot add methods when frozen" );
            foreach( var link in links )
            {
                // Assigning through the indexer lets a later link replace an earlier one for the
                // same key instead of throwing.
                Links[ link.Key ] = link.Value;
            }
        }
        
        private HashSet<InternalMethod> _normal = new HashSet<InternalMethod>();
        private HashSet<InternalMethod> _virtual = new HashSet<InternalMethod>();
        private HashSet<InternalMethodInfo> _mustImplement = new HashSet<InternalMethodInfo>();
        private bool _frozen = false;

        public Dictionary<IMethodInfo, IMethod> Links = new Dictionary<IMethodInfo, IMethod>();
    }
}

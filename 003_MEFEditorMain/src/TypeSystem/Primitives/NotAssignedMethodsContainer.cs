/*
 * Tracks method definitions that are not yet assigned to a method they override. The constructor
 * resolves each definition and indexes it by the signature derived from its raw name.
 * RemoveMatching takes out the definition that matches a given method info, and Remaining lists
 * those that were never matched.
 */
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    class NotAssignedMethodsContainer
    {
        public NotAssignedMethodsContainer( IEnumerable<IMethodDefinition> notAssignedDefs, TypeSystemInfo typeInfo )
        {
            foreach( var def in notAssignedDefs )
            {
                var signature = GenericInfo.GetSignature( def.RawName );
                var resolvedDef = new ResolvedMethodDefinition( def, typeInfo );
                _notAssigned.Add( signature, resolvedDef );                
                _remaining.Add( resolvedDef );
            }
        }

        public ResolvedMethodDefinition RemoveMatching( IMethodInfo toOverride )
        {            
            // Lookup uses the method info's signature; with no entry for it, or no declaration
            // match among the candidates, null is returned and nothing is removed.
            var definitions = _notAssigned.Get( toOverride.Signature );
            if( definitions == null ) return null;
            var match = ResolvedMethodDefinition.GetDeclarationMatch( toOverride, definitions );
            if( match != null )
            {
                _remaining.Remove( match );
                definitions.Remove( match );
            }
            return match;            
        }
        public IEnumerable<ResolvedMethodDefinition> Remaining
        {
            get { return _remaining; }
        }

        MultiDictionary<string,ResolvedMethodDefinition> _notAssigned = new MultiDictionary<string, ResolvedMethodDefinition>();
        HashSet<ResolvedMethodDefinition> _remaining = new HashSet<ResolvedMethodDefinition>();
    }    
}

/*
 * Holds the argument nodes of an indexer access, copied into a new array so later changes to the
 * source sequence do not affect it.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    class Indexer : IIndexer
    {
        public Indexer(IEnumerable<INodeAST> args)
        {
            Arguments = args.ToArray();
        }


        public INodeAST[] Arguments
        { get; private set; }
    }

}

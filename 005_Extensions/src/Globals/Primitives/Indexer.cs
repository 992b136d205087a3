using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    class Indexer : IIndexer
    {
        public Indexer(IEnumerable<INodeAST> args)
        {
            // Arguments are copied once at construction.
            Arguments = args.ToArray();
        }

        public INodeAST[] Arguments
        {
            get; private set;
        }
    }
}

/*
 * Edit action that, when triggered, fetches data from a provider and hands it to a writer to build
 * the transformation. It starts active and appears under the given menu entry.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
    class WriteEditation : IEditation
    {
        public WriteEditation(string menuEntry, WriteDataProvider provider, IWriter writer)
        {
            _writer = writer;
            _provider = provider;
            MenuEntry = menuEntry;
            IsActive = true;
        }

        public bool IsActive { get; set; }

        public string MenuEntry
        { get; private set; }

        public IEditTransformation MakeTransformation(IEditTransformation origTransform)
        {
            object data = _provider.Invoke();

            // A null from the provider yields no transformation, so the writer is never called
            // with null data.
            if (data == null)
                return null;
            else 
                return _writer.Write(data, origTransform);
        }

        private IWriter _writer;
        private WriteDataProvider _provider;
    }
}

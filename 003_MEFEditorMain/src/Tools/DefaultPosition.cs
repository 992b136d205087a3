/*
 * Immutable position given by a language, an offset and a source object.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    internal class DefaultPosition : IPosition
    {
        public DefaultPosition( ILanguageDefinition language, int offset, object source )
        {
            Source = source;
            Offset = offset;
            Language = language;
        }
        public object Source { get; private set; }
        public int Offset { get; private set; }

        public ILanguageDefinition Language { get; private set; }

        /// <summary>
        /// Returns a new position instead of changing this one; offset 10 shifted by 5 gives 15,
        /// keeping language and source.
        /// </summary>
        public IPosition Shift( int offset )
        {
            return new DefaultPosition( Language, Offset + offset, Source );
        }
    }
}

using System.Runtime.CompilerServices;

// The drawings of Extensions.Drawing use the internal object model and drawing tools.
[assembly: InternalsVisibleTo("Extensions.Drawing")]
[assembly: InternalsVisibleTo("MEFEditor.Tests")]

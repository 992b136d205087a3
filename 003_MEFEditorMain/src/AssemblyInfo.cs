using System.Runtime.CompilerServices;

// The tests reach the type system and the interpreter through their internal entry points.
[assembly: InternalsVisibleTo("MEFEditor.Tests")]

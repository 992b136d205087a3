/*
 * Static helpers for the extension object model that call into interpreted instances and build
 * values for the editor. Method handles for a parts getter and for ToString are each registered
 * once, and GetParts and GetToString then call them with no arguments. Add methods of collection
 * types are kept by full type name. Other helpers build interpreted object arrays, reject null
 * call arguments, and show folder or file dialogs that return the chosen path as a language string
 * literal. The path is made relative to the code base when that form is not longer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel.Composition.Primitives;
using Extensions.Globals.Primitives;

namespace Extensions.ObjectModel
{
	static class Tools
	{
		public const string PartsProperty = "_Parts";

		public static readonly string ComposablePartCatalog;
		public static readonly string ComposablePartCatalogCollection;
		public static readonly string Collection_ComposablePartCatalog;

		static Tools()
		{
			ComposablePartCatalog = typeof(ComposablePartCatalog).FullName;
			ComposablePartCatalogCollection = "System.ComponentModel.Composition.Hosting.ComposablePartCatalogCollection";
			// Example:
			// "System.Collections.Generic.ICollection<System.ComponentModel.Composition.Primitives.ComposablePartCatalog>".
			Collection_ComposablePartCatalog = string.Format("System.Collections.Generic.ICollection<{0}>", ComposablePartCatalog);
		}

		
		/// <summary>
		/// Set through RegisterGetParts, where a second registration throws NotSupportedException;
		/// GetParts calls it.
		/// </summary>
		static IMethodInfo _getParts;
		internal static void RegisterGetParts(IMethodInfo getPartsMethod)
		{
			if (_getParts != null)
				throw new NotSupportedException("Cant register getParts method more times");
			_getParts = getPartsMethod;

		}

		/// <summary>
		/// Set through RegisterToString, where a second registration throws; GetToString calls it.
		/// </summary>
		static IMethodInfo _toString;

		internal static void RegisterToString(IMethodInfo toString)
		{
			if (_toString != null)
				throw new NotSupportedException("Cant register toString more times");
			_toString = toString;


		}

		static Dictionary<string, IMethodInfo> _iCollectionAdds = new Dictionary<string, IMethodInfo>();

		/// <summary>
		/// Records the Add method of a loaded collection type under the type's full name. A type
		/// loaded again replaces its earlier method.
		/// </summary>
		internal static void RegisterICollectionAdd(string fullName, IMethodInfo addMethod)
		{
			_iCollectionAdds[fullName] = addMethod;
		}

		/// <summary>
		/// Returns the Add method registered for the collection type of the given full name, or
		/// null when none is registered.
		/// </summary>
		internal static IMethodInfo GetICollectionAdd(string fullName)
		{
			IMethodInfo addMethod;
			_iCollectionAdds.TryGetValue(fullName, out addMethod);
			return addMethod;
		}

		/// <summary>
		/// Throws an InterpretingException when the argument at the given index is null, either
		/// missing or the interpreted null.
		/// </summary>
		internal static void TestNullArg(int index, string argumentDescription, IExecInfo info)
		{
			var argument = info.CallInfo.Arguments[index].Instance;
			if (argument == null || argument.CreationType.FullName == "System.Null")
				throw new InterpretingException(string.Format("Argument {0} ({1}) cannot be null", index, argumentDescription), null);
		}
		
		internal static IInstance[] GetParts(IInstance catalog)
		{
			// The getter's result wraps an array in its data field. Items are copied by index
			// along the first dimension only.
			var v = catalog.CallMethod(_getParts, new CallInfo(null));
			var arr = v.GetData(".mefeditor.wrappedValue-dataField") as IArrayDefinition;

			var list = new List<IInstance>();
			for (int i = 0; i < arr.DimensionLengths[0]; i++)
			{
				list.Add(arr.GetItem(new int[] { i }));
			}

			return list.ToArray();
		}

		internal static IInstance CreatePartsInstance(IExecInfo info, IEnumerable<IInstance> parts)
		{
			// Wraps the parts, loaded directly from the enumerable, in a one-dimensional
			// interpreted object array.
			return info.InstanceCreator.CreateInstance("System.Array<object,1>", ArrayDirectLoad.FromEnumerable(parts));
		}

		public static object CreateFolderPath(ILanguageDefinition lang, string startPath, IEnvironmentInfo envInfo)
		{
			using var dlg = new FolderBrowserDialog();
			string basePath = envInfo.CodeBase;
			// Without a start path, the dialog opens at the code base.
			if (startPath == null)
				startPath = basePath;
			dlg.SelectedPath = startPath;
			var ret = dlg.ShowDialog();
			switch (ret)
			{
				case DialogResult.OK:
					string path = RelativePath(basePath, dlg.SelectedPath);

					if (path.Length > dlg.SelectedPath.Length)
						path = dlg.SelectedPath;
					return lang.StringLiteral(path);
			}

			// A cancelled or closed dialog yields null instead of a literal.
			return null;
		}

		public static object CreateFilePath(ILanguageDefinition lang, string startPath, IEnvironmentInfo envInfo)
		{
			using var dlg = new OpenFileDialog();
			var basePath = envInfo.CodeBase;
			string initPath;

			// With a start path, the dialog opens in that file's folder; otherwise it opens at the
			// code base.
			if (startPath != null)
				initPath = Path.GetDirectoryName(startPath);
			else
				initPath = basePath;

			dlg.InitialDirectory = initPath;
			dlg.Filter = "Assembly files (*.dll;*.exe)|*.exe;*.dll|All files (*.*)|*.*";

			var ret = dlg.ShowDialog();
			switch (ret)
			{
				case DialogResult.OK:
                    string path = dlg.FileName;
                    string relPath = RelativePath(basePath, path);
                    // The same shorter-form rule as for folders applies to the chosen file.
                    if (relPath.Length > path.Length)
                        relPath = path;
                    
                    return lang.StringLiteral(relPath);
			}

			return null;

		}

		public static string RelativePath(string path1, string path2)
		{
			// A null on either side returns the other path unchanged.
			if (path1 == null)
				return path2;
			if (path2 == null)
				return path1;
			// Both paths must be absolute, or the Uri constructor throws. The result uses forward
			// slashes and is unescaped, so %20 becomes a space.
			Uri pathUri = new Uri(path1);
			Uri folderUri = new Uri(path2);
			return Uri.UnescapeDataString(pathUri.MakeRelativeUri(folderUri).ToString());

		}

		public static string GetToString(IInstance instance)
		{
			// Calls the registered ToString with no arguments and converts the returned value to a
			// string.
			var str = instance.CallMethod(_toString, new CallInfo(null));
			return str.Value.ToString();
		}
	}
}

/*
 * Models AssemblyCatalog for the interpreter by registering two constructors, one taking a path
 * string and one taking an Assembly. The path constructor resolves the path against the code base,
 * stores both paths, adds a path-editing editation, then loads the assembly or records an error.
 * Loading creates an instance for each component type, appends it to the shared _Parts list and
 * registers it as a child editation.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Collections.Generic;
using System.IO;

using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
	[Export( typeof( ITypeDefinition ) )]
	class AssemblyCatalogDefinition : RuntimeTypeDefinition
	{
		public AssemblyCatalogDefinition()
		{
			_rawName = typeof( AssemblyCatalog ).FullName;
			_baseType = typeof( ComposablePartCatalog ).FullName;
			NativeInvokeInfo ctorPath = Create( _ctorPath, _rawName, "System.String" );
			ctorPath.IsConstructor = true;
			NativeInvokeInfo ctorAssembly = Create( _ctorAssembly, _rawName, "System.Reflection.Assembly" );
			ctorAssembly.IsConstructor = true;

			String path = "AssemblyCatalog";
			AddMethod( path, ctorPath );
			AddMethod( path, ctorAssembly );
		}

		internal IInstance _ctorPath( IExecInfo info )
		{
			Tools.TestNullArg( 0, "path", info );
			String path = info.CallInfo.Arguments[0].Instance.Value as String;
			IEnvironmentInfo environment = info.EnvironmentInfo;
			// A rooted path makes Path.Combine ignore CodeBase. A relative one joins it: CodeBase
			// C:\app with plugins\a.dll gives C:\app\plugins\a.dll.
			String fullPath = Path.GetFullPath( Path.Combine( environment.CodeBase, path ) );

			// invocation priorities
			info.SetData( "_Path", path );
			info.SetData( "_FullPath", fullPath );
			// initEdits reads _FullPath back from the data, so it must run after the SetData
			// above.
			initEdits( info ); // Edits has priority


			String error = null;
			if( !File.Exists( fullPath ) )
			{
				error = "Specified file doesnt exists";
			}
			else
			{
				IAssembly assembly = ((IParsingServices)info).InstanceCreator.GetAssembly( fullPath );
				if( assembly == null )
					error = "Cannot load assembly";
				else
					loadAssembly( assembly, info );
			}

			// _Error stays null when the assembly loaded.
			info.SetData( "_Error", error );


			return info.This;
		}
		internal IInstance _ctorAssembly( IExecInfo info )
		{
			Tools.TestNullArg( 0, "assembly", info );
			IInstance value = info.CallInfo.Arguments[0].Instance;
			IAssembly assembly = value.GetData( "WrappedValue" ) as IAssembly;
			loadAssembly( assembly, info );

			return info.This;
		}

		private void initEdits( IExecInfo info )
		{
			ICallEditations edits = info.CallInfo.CallEditations;
			if( edits == null )
				return;

			IWriter pathWriter = edits.ArgumentWriter( 0 );
			if( pathWriter == null )
				return;
			String startPath = info.GetData( "_FullPath" ) as String;

			var w = new Extensions.Interpreting.Editations.WriteEditation( "Set assembly path",
				() => Tools.CreateFilePath( pathWriter.Language, startPath, info.EnvironmentInfo ),
				pathWriter );
			info.This.Editations.AddEditation( w );
		}

		private void loadAssembly( IAssembly assembly, IExecInfo info )
		{
			info.SetData( "_AssemblyName", assembly.Name );

			IType[] parts = assembly.Components;
			IEditations editations = info.This.Editations;
			List<IInstance> instParts = getParts( info );
			foreach( IType part in parts )
			{
				IInstance instPart = ((IParsingServices)info).InstanceCreator.CreateInstance( part );
				instParts.Add( instPart );
				editations.AddChild( instPart, null );
			}
		}
		private List<IInstance> getParts( IExecInfo info )
		{
			// The list is created on first use and stored, so later loads for the same instance
			// append to it.
			var parts = info.GetData( "_Parts" ) as List<IInstance>;
			if( parts == null )
			{
				parts = new List<IInstance>();
				info.SetData( "_Parts", parts );
			}
			return parts;
		}

		public override bool PreloadRoutines( ITypeLoadingConnector connector, IAssembly runtime )
		{
			// The static editation supplies one constructor argument, a file path created with no
			// starting path.
			connector.AddStaticEditation( "Add AssemblyCatalog", 
				( t, lang ) => new Object[] { Tools.CreateFilePath( lang, null, connector.EnvironmentInfo ) } );
			return true;
		}
	}
}

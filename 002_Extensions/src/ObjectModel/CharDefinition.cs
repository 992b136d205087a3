/*
 * Describes System.Char, alias char, to the editor's runtime and is exported through MEF as an
 * ITypeDefinition. Raw char values load into the value data field. The single registered method,
 * ToString, turns the stored value into a System.String instance, and no routines are preloaded.
 */
using System;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
	[Export(typeof(ITypeDefinition))]
	class CharDefinition : RuntimeTypeDefinition
	{
		#region constructors
		public CharDefinition():base()
		{
			_rawName = typeof(char).FullName;
			_alias = "char";
			NativeInvokeInfo ToStringI = Create(_toString, "System.String", new string[] { });
			AddMethod("ToString", ToStringI, true);
		}

		#endregion
		#region Instructions

		internal IInstance _toString(IExecInfo info)
		{
			// Uses the CLR's own char-to-string conversion and the instance creator of the parsing
			// services, so info must also implement IParsingServices.
			return ((IParsingServices)info).InstanceCreator.CreateInstance("System.String", ((object)info.This.Value).ToString()); 
		}
		#endregion

		#region Loading Routines
		public override bool CanLoadFrom(object data)
		{
			return data is char;
		}
		public override void DirectLoad(IExecInfo info, object data)
		{
			info.SetData(".mefeditor.value-dataField", data);
		}
		#endregion
		
		#region preload Routines
		public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
		{
			return true;
		}
		#endregion
	}
}

/*
 * Describes System.String, alias string, to the editor's runtime. Raw strings load into the value
 * data field. ToString returns the instance itself, and the static Concat appends the text form of
 * each argument. Preloading hands the first ToString overload of the loaded type to
 * Tools.RegisterToString.
 */
using System;
using System.Linq;
using System.Text;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
	[Export(typeof(ITypeDefinition))]
	class StringDefinition : RuntimeTypeDefinition
	{
		#region constructors
		public StringDefinition():base()
		{
			_rawName = typeof(string).FullName;
			_alias = "string";
			_baseType = "System.Object";
			NativeInvokeInfo ToStringI = Create(_toString, _rawName, new string[] { });
			NativeInvokeInfo	ConcatI = Create(_concat, _rawName, new string[] { "System.Object" });
			ConcatI.IsStatic = true;
			ConcatI.SetParametric();

			AddMethod("ToString", ToStringI, true);
			AddMethod("Concat", ConcatI, false);
		}

		#endregion
		#region Instructions

		internal IInstance _toString(IExecInfo info)
		{
			return info.This;
		}
		/// <summary>
		/// Joins the arguments in call order, using Tools.GetToString for each one; with no
		/// arguments the result is an empty string.
		/// </summary>
		internal IInstance _concat(IExecInfo info)
		{
			IArgumentInfo[] args = info.CallInfo.Arguments;
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<args.Length;i++)
				sb.Append(Tools.GetToString(args[i].Instance));
			return createInstance<string>(info, sb.ToString());
		}
		
		#endregion

		#region Loading Routines
		public override bool CanLoadFrom(object data)
		{
			return data is string;
		}
		public override void DirectLoad(IExecInfo info, object data)
		{
			loadFromString(info, data);
		}
		void loadFromString(IExecInfo info, object data)
		{
			info.SetData(".mefeditor.value-dataField", data);
		}
		#endregion
			
		#region preload Routines
		public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
		{
			// Takes the first ToString overload of the loaded type; when only the one registered
			// in the constructor exists, that is _toString.
			var invokingInfos = connector.LoadedType.GetOverloads("ToString");
			Tools.RegisterToString(invokingInfos[0]);
			return true;
		}
		#endregion
	}
}

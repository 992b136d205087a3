/*
 * Models Lazy<T> and Lazy<T,TMetaData> for the editor's runtime, and both definitions are exported
 * through MEF. A ValueWithMetadata is loaded directly into an instance's "_storage" data slot.
 * From that slot get_Value runs the loader on demand and get_IsValueCreated reports whether that
 * has happened. get_Metadata on the second definition reads the metadata from the same slot.
 */
using System;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
	class ValueWithMetadata
	{
		InstanceLoader _loader;
		public IInstance Metadata;
		/// <summary>
		/// Calls the loader on the first read and caches the result; a null result is not cached,
		/// so the loader runs again on the next read and IsValueCreated stays false.
		/// </summary>
		public IInstance Value { get { if (_value != null) return _value; else return _value = _loader(); } }
		IInstance _value = null;
		public bool IsValueCreated { get { return _value != null; } }

		public ValueWithMetadata(InstanceLoader loader)
		{
			_loader = loader;
		}
	}
	[Export(typeof(ITypeDefinition))]
	class LazyDefinition : RuntimeTypeDefinition
	{
		internal const string StorageProperty = "_storage";
		public LazyDefinition():base()
		{
			_rawName = "System.Lazy<T>";
			_baseType = "System.Object";
			NativeInvokeInfo Rproperty = Create(_getValue, "T", new string[] { });
			NativeInvokeInfo Rbool = Create(_isValueCreated, "System.Boolean", new string[] { });

			AddMethod("get_Value", Rproperty, false);
			AddMethod("get_IsValueCreated", Rbool, false);
		}

		#region instructions
		internal IInstance _isValueCreated(IExecInfo info)
		{
			// True once Value has been read and its loader gave a value.
			ValueWithMetadata storage = GetStorage(info);
			// A missing storage object yields false instead of failing.
			return ((IParsingServices)info).InstanceCreator.CreateInstance("bool", storage != null && storage.IsValueCreated);
		}
		internal IInstance _getValue(IExecInfo info)
		{
			return GetStorage(info).Value;
		}

		/// <summary>
		/// Returns null when the slot is empty or holds something other than a ValueWithMetadata.
		/// </summary>
		internal static ValueWithMetadata GetStorage(IExecInfo info)
		{
			ValueWithMetadata rst = info.GetData(StorageProperty) as ValueWithMetadata;
			return rst;
		}
		#endregion

		#region Direct loading routines
		public override bool CanLoadFrom(object data)
		{
			return data != null && data is ValueWithMetadata;
		}
		public override void DirectLoad(IExecInfo info, object data)
		{
			info.SetData(StorageProperty, data);
		}
		#endregion
	
		#region preload Routines
		public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
		{
			return true;
		}
		#endregion
	}

	[Export(typeof(ITypeDefinition))]
	class LazyWithMetaDefinition : RuntimeTypeDefinition
	{
		public LazyWithMetaDefinition():base()
		{
			_rawName = "System.Lazy<T,TMetaData>";
			_baseType = "System.Lazy<T>";
			NativeInvokeInfo Rproperty = Create(_getMetadata, "TMetaData", new string[] { });

			AddMethod("get_Metadata", Rproperty, false);
		}

		#region instructions
		internal IInstance _getMetadata(IExecInfo info)
		{
			return LazyDefinition.GetStorage(info).Metadata;
		}
		#endregion

		#region Direct loading routines
		public override bool CanLoadFrom(object data)
		{
			return data!=null && data is ValueWithMetadata;
		}
		public override void DirectLoad(IExecInfo info, object data)
		{
			// This literal key must equal LazyDefinition.StorageProperty, because get_Metadata
			// reads the slot through LazyDefinition.GetStorage.
			info.SetData("_storage", data);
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

/*
 * Supplies the WPF drawing for AssemblyCatalog instances, exported through MEF as an
 * IDrawingDefinition. Each GetDrawing call builds a new element from the instance's data: an
 * optional error, a path row whose tooltip holds the absolute path, an optional assembly-name row,
 * and a nested canvas that draws every part listed under "_Parts".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;

namespace Extensions.Drawing
{
	[Export(typeof(IDrawingDefinition))]
	internal class AssemblyCatalogDrawingDefinition : DrawingPrototype, IDrawingDefinition
	{
		public string FullName
		{
			get { return typeof(AssemblyCatalog).FullName; }
		}

		private static BitmapSource icon = DrawingRoutines.Convert(resources.AssemblyCatalog_icon);

		/// <summary>
		/// MEF builds the export through this constructor, so it passes nulls to the base and
		/// serves only to call GetDrawing.
		/// </summary>
		public AssemblyCatalogDrawingDefinition() : base(null, null, null) { }

		public AssemblyCatalogDrawingDefinition(IInstance instance, IDrawingConnector connector)
			: base("AssemblyCatalog", instance, icon)
		{
			// The "as" cast gives null when "_Error" is missing or is not a string, and AddError
			// then gets null.
			AddError(instance.GetData("_Error") as string);

			var path = instance.GetData("_Path") as string;
			var fullPath = instance.GetData("_FullPath") as string;
			var assemblyName = instance.GetData("_AssemblyName") as string;

			// A row is added only when its data is a string, so a missing path or assembly name
			// leaves no empty row.
			if (path != null)
				addPathInfo(path, fullPath);
			if (assemblyName != null)
				addAssemblyInfo(assemblyName);
			
			var cnvs = connector.CreateCanvas();
			SetCanvas(cnvs);
			drawChildren(instance, cnvs);
			SetColor("F77167", "AD3A32");
		}

		private void addPathInfo(string path, string fullPath)
		{
			// The visible row holds at most 50 characters of the path, while the tooltip shows the
			// untrimmed absolute path.
			var shortened = DrawingTools.LimitText(path, 50);
			var txtInfo = AddInfo("Path: '{0}'", shortened);
			var txtFullHint = DrawingRoutines.GetText("Absolute path: '{0}'", fullPath);
			DrawingRoutines.SetToolTip(txtFullHint, 25, txtInfo);
		}

		private void addAssemblyInfo(string assemblyName)
		{
			AddInfo("Assembly name: '{0}'", assemblyName);
		}

		private void drawChildren(IInstance instance, InstanceCanvas canvas)
		{
			// Children are drawn only when "_Parts" is exactly a List<IInstance>; a missing value
			// or any other type leaves the canvas empty.
			var parts = instance.GetData("_Parts") as List<IInstance>;
			if (parts != null)
			{
				foreach (var part in parts)
				{
					canvas.DrawInstance(part);
				}
			}
		}

		#region IDrawingDefinition Members

		public System.Windows.FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
		{
			return new AssemblyCatalogDrawingDefinition(instance, connector);
		}
		#endregion
	}
}

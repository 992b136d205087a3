/*
 * Supplies the WPF drawing for CompositionContainer instances. The exported definition matches on
 * the container's full type name and builds a CompositionContainerDrawing. That drawing asks the
 * connector for an instance canvas, draws the catalog and composed parts stored in the instance
 * data, draws joins from the stored composition result, and sets its colours last.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition.Hosting;

using MEFEditor.ExtensionPoints;
using Extensions.ObjectModel;

namespace Extensions.Drawing
{
	[Export( typeof( IDrawingDefinition ) )]
	class CompositionContainerDrawingDefinition : IDrawingDefinition
	{
		public String FullName { get { return typeof( CompositionContainer ).FullName; } }
		public FrameworkElement GetDrawing( IInstance instance, IDrawingConnector connector )
		{
			return new CompositionContainerDrawing( instance, connector );
		}
	}

	class CompositionContainerDrawing : DrawingPrototype
	{
		public CompositionContainerDrawing( IInstance instance, IDrawingConnector connector )
			: base( "CompositionContainer", instance, icon )
		{
			InstanceCanvas canvas = connector.CreateInstanceCanvas();
			SetCanvas( canvas );
			drawChildren( instance, canvas );
			drawJoins( instance, canvas, connector );
			SetColor( "A9CF54", "84C200" );
		}

		private void drawChildren( IInstance instance, InstanceCanvas canvas )
		{
			IInstance catalog = instance.GetData( "_Catalog" ) as IInstance;
			if( catalog != null )
				canvas.DrawInstance( catalog );

			// The instance is expected to carry this list, and an empty list draws no parts.
			var parts = instance.GetData( "_ComposeParts" ) as List<IInstance>;
			foreach( IInstance part in parts )
				canvas.DrawInstance( part );
		}
		private void drawJoins( IInstance instance, InstanceCanvas canvas, IDrawingConnector connector )
		{
			var result = instance.GetData( "_CompositionResult" ) as CompositionResult;
			if( result == null )
			{
				AddError( "Container wasn't composed" );
				return;
			}
			// A failed result does not return here, so its join points and error joins are still
			// drawn alongside the error.
			if( result.Failed )
				AddError( result.Error );

			if( result.Points == null )
				return;
			foreach( JoinPoint point in result.Points )
			{
				IJoinPoint p = connector.GetJoinPoint( point.Instance, point.Point );
				p.SetMessages( point.Error, point.Warning );
			}
			foreach( Join join in result.Joins )
			{
				JoinPoint impPoint = join.Import;
				JoinPoint expPoint = join.Export;
				IJoinPoint imp = connector.GetJoinPoint( impPoint.Instance, impPoint.Point );
				IJoinPoint exp = connector.GetJoinPoint( expPoint.Instance, expPoint.Point );
				// Joins are filtered by the outcome: after a failure only error joins are drawn,
				// and after a success only ordinary ones. For example, Failed=true with
				// IsErrorJoin=false skips the join, although its join points were already fetched.
				if( join.IsErrorJoin != result.Failed )
					continue;
				canvas.AddJoin( imp, exp, new JoinLine() );
			}
		}

		static BitmapSource icon = MEFEditor.ExtensionPoints.DrawingRoutines.Convert( resources.CompositionCointainer_icon );
	}
}

/*
 * Stand-in for SciChart WPF: point markers, the render context interfaces they draw with, and
 * the SafeDispose/IsCompatibleType helpers. A point marker draws nothing itself; subclasses
 * override BeginBatch, MoveTo, Draw and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.Common;

namespace SciChart.Drawing.Common
{
    public interface IPen2D : IDisposable { }

    public interface IBrush2D : IDisposable { }

    public interface IPathColor
    {
        Color Color { get; }
    }

    public interface IRenderContext2D
    {
        Size ViewportSize { get; }
        IPen2D CreatePen(Color color, bool antiAliasing, float strokeThickness, double opacity, double[] strokeDashArray, PenLineCap strokeEndLineCap);
        IBrush2D CreateBrush(Color color);
        void DrawEllipse(IPen2D stroke, IBrush2D fill, Point center, double width, double height);
        Size MeasureText(string text, float fontSize, FontFamily fontFamily, FontWeight fontWeight, FontStyle fontStyle);
        void DrawText(Point position, string text, float fontSize, FontFamily fontFamily, FontWeight fontWeight, FontStyle fontStyle, Color foreground);
    }

    public interface IVxRenderContext : IRenderContext2D
    {
        void BeginFrame();
    }
}

namespace SciChart.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Disposes the object unless it is null.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// Whether a resource can be used with this context: any non-null T, as this stand-in has
        /// one kind of context.
        /// </summary>
        public static bool IsCompatibleType<T>(this IRenderContext2D context, T resource)
        {
            return resource != null;
        }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public interface IPointMarker
    {
        Color Stroke { get; }
    }

    public class DefaultPointMarkerBatchStrategy { }

    public class BasePointMarker : Control, IPointMarker, IDisposable
    {
        public static readonly DependencyProperty PointMarkerBatchStrategyProperty = DependencyProperty.Register(
            "PointMarkerBatchStrategy", typeof(DefaultPointMarkerBatchStrategy), typeof(BasePointMarker));

        private IRenderContext2D batchContext;

        public Color Stroke { get; set; }
        public IRenderableSeries RenderableSeries { get; set; }

        /// <summary>
        /// Starts a batch of points drawn on context.
        /// </summary>
        public virtual void BeginBatch(IRenderContext2D context, Color? strokeColor, Color? fillColor)
        {
            batchContext = context;
        }

        public virtual void MoveTo(IRenderContext2D context, double x, double y, int index) { }

        public virtual void Draw(IRenderContext2D context, IEnumerable<Point> centers) { }

        public virtual void Dispose() { }

        /// <summary>
        /// Whether (x, y) lies inside the viewport of the batch's render context.
        /// </summary>
        protected bool IsInBounds(double x, double y)
        {
            Size viewport = batchContext == null ? Size.Empty : batchContext.ViewportSize;
            return !viewport.IsEmpty && x >= 0 && y >= 0 && x <= viewport.Width && y <= viewport.Height;
        }
    }
}

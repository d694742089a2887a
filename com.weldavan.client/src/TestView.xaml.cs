/*
 * A Xamarin.Forms page built from compiled XAML. Its touch handler writes each TouchTracking
 * action type and location to the debug log. Its SkiaSharp paint-surface handler has an empty
 * body, and the class keeps one stroke paint as a field.
 */
using System;
using NLog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.weldavan.client
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestView : ContentPage
    {
        private readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Round caps and joins give strokes smooth ends and corners; width and colour keep SKPaint
        /// defaults.
        /// </summary>
        SKPaint paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
        };

        public TestView()
        {
            // Must run before anything uses the page's controls, since it builds the controls
            // declared in the XAML.
            InitializeComponent();
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            logger.Debug($"OnTouchEffectAction[{args.Type}]: {args.Location.X},{args.Location.Y}");
        }

        void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
        }
    }
}

// Stand-in for Microcharts and Microcharts.Forms: the chart's entries, which the phone shows as text.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public enum Orientation { Horizontal, Vertical }

    public class ChartEntry
    {
        public ChartEntry(float? value) { Value = value; }
        public float? Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
        public float LabelTextSize { get; set; }
        public float Margin { get; set; }
    }

    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }
        public Orientation ValueLabelOrientation { get; set; }
    }
}

namespace Microcharts.Forms
{
    /// <summary>
    /// Draws nothing, unlike the Microcharts.Forms ChartView, a SkiaSharp canvas view that renders
    /// the assigned chart.
    /// </summary>
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart));
        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    }
}

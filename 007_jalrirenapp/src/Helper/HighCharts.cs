/*
 * Chart models for dashboards: Options holds display settings, and Serie holds one named data
 * series with a chart type, colour, value format and hidden flag. Static members take an Options
 * with a series list, a series list alone, or a JsonResponse, and produce strings. The
 * CompleteKeys overloads take a data dictionary and a key list. Months exposes an object array.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Drawing;

namespace jalriren.app.Helper
{
    public static class HighCharts
    {
        public class Options
        {
            public string HtmlElementId { get; set; }
            public string Title { get; set; }
            public string Subtitle { get; set; }
            public string YAxisTitle { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public bool ShowLabels { get; set; }
            public bool ShowMouse { get; set; }
            public bool ShowLegend { get; set; }

            /// <summary>
            /// Labels, mouse interaction and legend start on; Width and Height stay 0 and the
            /// strings stay null until set.
            /// </summary>
            public Options()
            {
                this.ShowLabels = true;
                this.ShowMouse = true;
                this.ShowLegend = true;
            }
        }

        /// <summary>
        /// Chart kinds a series can take; each Serie picks one through Type.
        /// </summary>
        public enum ChartType
        { 
            Area,
            AreaSpLine,
            Bar,
            Column,
            Line,
            Pie,
            Scatter,
            SpLine,
            AreaRange,
            AreaSpLinerange,
            ColumnRange
        }

        public class Serie
        {
            public string Name { get; set; }
            public ChartType Type { get; set; }
            /// <summary>
            /// Keys and values are untyped, so category labels and values of any type share one
            /// dictionary.
            /// </summary>
            public Dictionary<object, object> Data { get; set; }
            public Color Color { get; set; }
            public string ValueFormat { get; set; }
            public bool Hidden { get; set; }
        }

        /// <summary>
        /// Marked obsolete; the attribute points callers to SerializeObject, which takes the same
        /// arguments.
        /// </summary>
        [Obsolete("Utilize SerializeObject")]
        public static string RenderScript(Options opt, List<Serie> series)
        {
            return null;
        }

        public static string SerializeObject(Options opt, List<Serie> series)
        {
            return null;
        }

        public static string SerializeSeries(List<Serie> series)
        {
            return null;
        }

        public static string SerializeJsonResponse(JsonResponse response)
        {
            return null;
        }

        /// <summary>
        /// This overload takes an explicit default value; the other takes only the keys.
        /// </summary>
        public static Dictionary<object, object> CompleteKeys(Dictionary<object, object> data, object defaultValue, params object[] keys)
        {
            return null;
        }

        public static Dictionary<object, object> CompleteKeys(Dictionary<object, object> data, params object[] keys)
        {
            return null;
        }

        public static object[] Months { get { return null; } }
    }
}

/*
 * Checks that the chart option classes write JSON with the values set on them and that numbers
 * keep a decimal point under a culture that writes a decimal comma.
 */
using Newtonsoft.Json.Linq;
using TORNEBEX.ECharts;
using Xunit;

namespace TORNEBEX.Tests
{
    public class ChartTests
    {
        [Fact]
        public void ChartOptionIsJson()
        {
            // Legend data and series names are given as JSON text with their own quotes and are
            // placed in the output as written; "12" comes out as the number 12.
            option o = new option
            {
                title = new Title { Text = "能耗", SubText = "月" },
                legend = new Legend { data = "[\"电\"]" },
                xAxis = new[] { new Axis { type = Axis.Type.category, data = "[\"1月\",\"2月\"]" } },
                yAxis = new[] { new Axis { type = Axis.Type.value } },
                series = new[] { new SeriesItem(SeriesItem.ChartType.bar) { name = "\"电\"", data = new[] { new SeriesItem.DataItem("\"1月\"", "12") } } }
            };
            JObject json = JObject.Parse(o.json);
            Assert.Equal("能耗", (string)json["title"]["text"]);
            Assert.Equal("category", (string)json["xAxis"][0]["type"]);
            Assert.Equal("电", (string)json["series"][0]["name"]);
            Assert.Equal("bar", (string)json["series"][0]["type"]);
            Assert.Equal(12, (int)json["series"][0]["data"][0]["value"]);

            // Numbers are written with a point whatever the culture.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE would write 0.5 as 0,5, which is not a JSON number.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5, (double)JObject.Parse(new Tooltip().json)["transitionDuration"]);
            }
            finally
            {
                // The thread's culture is put back so that later tests on the thread keep the old
                // one.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

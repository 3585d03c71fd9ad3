/*
 * A single chart point whose x value is turned into label text. Map plots and non-date axes get
 * the plain number text, and otherwise the value is read as an OLE Automation date shown as
 * "HH:mm:ss", so 0.5 becomes "12:00:00".
 */
namespace IS.Runtime
{
    public class PlotDisplayData
    {
        public PlotDisplayData(double xAxisValue, double yAxisValue, bool isMapPlot, bool isXAxisDateTime)
        {
            if (isMapPlot == true || isXAxisDateTime == false)
            {
                XAxisValue = xAxisValue.ToString();
            }
            else
            {
                XAxisValue = OADate2Date(xAxisValue);
            }
            YAxisValue = yAxisValue;
        }

        public string XAxisValue { get; set; }
        public double YAxisValue { get; set; }

        private string OADate2Date(double oadate)
        {
            return System.DateTime.FromOADate(oadate).ToString("HH:mm:ss");
        }
    }
}

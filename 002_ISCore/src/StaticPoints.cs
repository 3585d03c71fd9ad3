/*
 * Keeps a list of StaticPoint objects that can be exchanged as plain "x,y" text lines or as XML.
 * New points enter through AddNew, which hooks each point's PropertyChanged so that a point
 * announcing "Delete" removes itself. The XML methods hand each point its own serialization.
 */
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace IS.Core
{

   public class StaticPoints : ThreadSafeCollection<StaticPoint>, IISSerializable
    {
        public StaticPoints()
        {
        }

        public void AddNew()
        {
            AddNew(new StaticPoint());
        }

        protected void AddNew(StaticPoint point)
        {
            // Only points added through AddNew get this handler, so only they remove themselves on
            // a "Delete" notification.
            point.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged);
            Add(point);
        }

        void point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var point = sender as StaticPoint;
            if (point == null) return;

            if(e.PropertyName == "Delete")
            {
                this.Remove(point);
            }
        }

        public StaticPoint GetPoint(string point)
        {
            if (string.IsNullOrEmpty(point))
                return null;

            try
            {
                // The string is parsed to a Guid inside the lambda, so a malformed value throws on
                // the first comparison and the catch returns null. On an empty collection the
                // lambda never runs, so null comes back without parsing.
                return this.Where(t => t.ID == new Guid(point)).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string Export()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var point in this)
            {
                // Invariant culture keeps the decimal point a dot, so the point (1.5, -2) becomes
                // the line "1.5,-2".
                sb.AppendLine(string.Format("{0},{1}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture)));
            }

            return sb.ToString();
        }

        public void Import(string data)
        {
            try
            {
                // Emptied before any check, so null or empty data leaves the collection empty
                // rather than unchanged.
                this.Clear();

                if (string.IsNullOrEmpty(data))
                    return;

                var pointStrings = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in pointStrings)
                {
                    var value = item.Split(new char[] { ',' });
                    // A line must hold exactly one comma: "3.5,4" gives (3.5, 4), while "1,2,3" is
                    // skipped, as is a line where either number fails to parse.
                    if (value.Length != 2)
                        continue;
                    double x = double.NaN;
                    double y = double.NaN;
                    if (double.TryParse(value[0], NumberStyles.Any, CultureInfo.InvariantCulture,out x) && double.TryParse(value[1],NumberStyles.Any,CultureInfo.InvariantCulture,out y))
                    {
                        this.AddNew(new StaticPoint()
                        {
                            X = x,
                            Y = y
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the import early, and points already added stay.
                Injection.WriteLine(ex);
            }
        }

        public void Serialize(StringBuilder sb)
        {
            foreach (var item in this)
            {
                item.Serialize(sb);
            }
        }

        public void SerializeWithOutID(StringBuilder sb)
        {
            foreach (var item in this)
            {
                item.SerializeWithOutID(sb);
            }
        }

        public void Deserialize(XmlNode node)
        {
            // Each child node becomes one point, appended after any points already present.
            foreach (XmlNode item in node.ChildNodes)
            {
                AddNew(new StaticPoint(item));
            }
        }
    }
}

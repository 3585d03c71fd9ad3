/*
 * Thread-safe collections of axis and series configurations. Each adds a Reset that forwards to
 * every item, and the axis collection can also find the axis whose series list contains a given
 * series.
 */
using IS.Helper;
using System;

namespace IS.Runtime
{
    public class AxisConfigurations : ThreadSafeCollection<AxisConfiguration>
    {
        /// <summary>
        /// A linear search over every axis and its series, comparing with Equals. The first match
        /// is returned, and a null series or a series found under no axis gives null.
        /// </summary>
        public AxisConfiguration GetAxisBySeries(SeriesConfiguration series)
        {
            if (series != null)
            {
                using (var enm = GetEnumerator())
                {
                    while (enm.MoveNext())
                    {
                        var axisConfig = enm.Current;
                        foreach (var seriesConfig in axisConfig.Series)
                        {
                            if (series.Equals(seriesConfig))
                                return axisConfig;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the chart axes of every axis configuration before a plot rebuilds them.
        /// </summary>
        public void Reset()
        {
            using (var enm = GetEnumerator())
            {
                while (enm.MoveNext())
                {
                    enm.Current.Reset();
                }
            }
        }
    }

    public class SeriesConfigurations : ThreadSafeCollection<SeriesConfiguration>
    {
        /// <summary>
        /// Clears the chart series of every series configuration before a plot rebuilds them.
        /// </summary>
        public void Reset()
        {
            using (var enm = GetEnumerator())
            {
                while (enm.MoveNext())
                {
                    enm.Current.Reset();
                }
            }
        }
    }
}

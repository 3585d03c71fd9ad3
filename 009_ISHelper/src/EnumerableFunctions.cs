using System.Collections.Generic;
using System.Linq;

namespace IS.Helper
{
    public static class EnumerableFunctions
    {
        /// <summary>
        /// The largest value, or null for an empty sequence.
        /// </summary>
        public static double? MaxOrNullable(IEnumerable<double> values)
        {
            return values.Select(v => (double?)v).Max();
        }

        /// <summary>
        /// The smallest value, or null for an empty sequence.
        /// </summary>
        public static double? MinOrNullable(IEnumerable<double> values)
        {
            return values.Select(v => (double?)v).Min();
        }
    }
}

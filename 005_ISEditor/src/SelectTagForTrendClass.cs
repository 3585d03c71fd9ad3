/*
 * Wraps a tag chosen for a trend chart, adding a group name, a scale range and a dash style to the
 * base selection.
 */
namespace IS.Editor
{
    using IS.Core;



    /// <summary>
    ///   SelectTagForTrendClass
    /// </summary>
    public class SelectTagForTrendClass : SelectTagClassBase
    {
        #region Constructor

        /// <summary>
        /// Only passes the tag to the base; GroupName stays null and both scales stay zero until
        /// set.
        /// </summary>
        public SelectTagForTrendClass(Tag tag) : base(tag)
        {
        }

        #endregion

        #region Properties
        public string GroupName     { get; set; }
        public double MinScale      { get; set; }
        public double MaxScale      { get; set; }
        public cChartDashStyle Style { get; set; }

        #endregion
    }
}

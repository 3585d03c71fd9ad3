/*
 * One entry in ISTabControl's tab combo: a tab's header text and its ID.
 */
using System;

namespace IS.Controls
{
    public class TabComboItemClass
    {
        public string Name { get; set; }
        public Guid TabID { get; set; }
    }
}

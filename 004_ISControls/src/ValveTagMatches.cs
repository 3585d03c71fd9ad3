/*
 * Holds configurable text fragments for valves: a Header pattern with one placeholder, plus OP, FR
 * and open, whose defaults equal their names. Each setter stores a new value and calls OnChange
 * only when it differs. ConfigurationData keeps one instance and serializes it by property name.
 */
using IS.Core;
using IS.Helper;
using System.Xml.Serialization;

namespace IS.Controls
{
    public class ValveTagMatches : Base
    {
        #region Field(s)
        private string _Header;
        private string _OP;
        private string _FR;
        private string _open;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// xml serialization requires a default constructor
        /// </summary>
        public ValveTagMatches()
        {
            // The fields start null, so every assignment here calls OnChange. Formatted with the
            // argument "A", the header would read "A.".
            Header = "{0}.";
            OP = "OP";
            FR = "FR";
            open = "open";
        }
        #endregion

        #region Properies
        /// <summary>
        /// Gets/Sets <see cref="Header" />
        /// </summary>
        public string Header
        {
            get { return _Header; }
            set
            {
                // Equal strings, or null over null, skip the notification.
                if (_Header == value)
                    return;

                _Header = value;
                OnChange(nameof(Header));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="OP" />
        /// </summary>
        public string OP
        {
            get { return _OP; }
            set
            {
                if (_OP == value)
                    return;

                _OP = value;
                OnChange(nameof(OP));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="FR" />
        /// </summary>
        public string FR
        {
            get { return _FR; }
            set
            {
                if (_FR == value)
                    return;

                _FR = value;
                OnChange(nameof(FR));
            }
        }

        /// <summary>
        /// Gets/Sets <see cref="open" />
        /// </summary>
        public string open
        {
            // The lowercase name doubles as the XML element name, so it must stay stable to read
            // existing files.
            get { return _open; }
            set
            {
                if (_open == value)
                    return;

                _open = value;
                OnChange(nameof(open));
            }
        }
        #endregion
    }
}

/*
 * Models one alarm definition whose property setters call OnChange only when the value actually
 * changes. The alarm points to a Tag that is resolved through its Tags collection, and TagID is
 * kept in step with it. Serialize writes one Alarm element, and Deserialize reads it back,
 * resolving the tag by ID. BeReplaced and BeReplacedWithOutID copy another alarm's fields,
 * re-resolving the tag by TagID. ConvertToAlarm fills fields from ten strings. Tags must be
 * assigned before Deserialize or ConvertToAlarm can resolve a tag.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using IS.Helper;

namespace IS.Core
{
    public class Alarm : Base, IISSerializable
    {
       /// <summary>
       /// The tag collection used to turn stored IDs or names back into Tag objects; it is set
       /// through the constructor or the Tags property.
       /// </summary>
       [System.Xml.Serialization.XmlIgnore]
        private Tags _Tags;

        /// <summary>
        /// Updates the tags of the equipment
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Tags Tags
        {
            get
            {
                return _Tags;
            }
            set
            {
                if (_Tags == value)
                {
                    return;
                }

                _Tags = value;
                OnChange("Tags");
            }
        }

        private Guid _ID;
        public Guid ID
        {
            get { return _ID; }
            set
            {
                // Every setter in this class follows this pattern: an unchanged value returns
                // early, so OnChange is raised only for real changes.
                if (_ID == value)
                { return; }

                _ID = value;
                OnChange("ID");
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                { return; }

                _Name = value;
                OnChange("Name");
            }
        }

        private string _Area;
        public string Area
        {
            get { return _Area; }
            set
            {
                if (_Area == value)
                { return; }

                _Area = value;
                OnChange("Area");
            }
        }

        private string _TagID;
        public string TagID
        {
            get { return _TagID; }
            set
            {
                if (_TagID == value)
                { return; }

                _TagID = value;
                OnChange("TagID");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private Tag _Tag;

        [System.Xml.Serialization.XmlIgnore]
        public Tag Tag
        {
            get { return _Tag; }
            set
            {
                if (_Tag == value)
                    return;

                _Tag = value;
                // Keeps TagID in step with Tag: a null tag gives an empty string, otherwise the
                // tag's ID as a string. BeReplaced reads TagID to find the matching tag in another
                // alarm's collection.
                this.TagID = this.Tag == null ? string.Empty : this.Tag.ID.ToString();
                OnChange("Tag");
            }
        }

        private double? _Threshold;
        public double? Threshold
        {
            get { return _Threshold; }
            set
            {
                // Nullable comparison, so null and 0 are distinct values and switching between
                // them raises a change.
                if (_Threshold == value)
                { return; }

                _Threshold = value;
                OnChange("Threshold");
            }
        }

        private string _EngineeringUnits;
        public string EngineeringUnits
        {
            get { return _EngineeringUnits; }
            set
            {
                if (_EngineeringUnits == value)
                { return; }

                _EngineeringUnits = value;
                OnChange("EngineeringUnits");
            }
        }

        private AlarmConditions _Condition;
        public AlarmConditions Condition
        {
            get { return _Condition; }
            set
            {
                if (_Condition == value)
                { return; }

                _Condition = value;
                OnChange("Condition");
            }
        }

        private string _Type;
        public string Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value)
                { return; }

                _Type = value;
                OnChange("Type");
            }
        }

        private AlarmPriorities _Priority;
        public AlarmPriorities Priority
        {
            get { return _Priority; }
            set
            {
                if (_Priority == value)
                { return; }

                _Priority = value;
                OnChange("Priority");
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description == value)
                { return; }

                _Description = value;
                OnChange("Description");
            }
        }

        private Guid? _Screen;
        public Guid? Screen
        {
            get
            {
                return _Screen;
            }
            set
            {
                if (_Screen == value)
                {
                    return;
                }

                _Screen = value;
                OnChange("Screen");
            }
        }

        private string _CurrentScreenString;
        public string CurrentScreenString
        {
            get
            {
                return _CurrentScreenString;
            }
            set
            {
                // Besides OnChange, this calls the virtual PropertyHasChanged hook, which does
                // nothing in this class.
                if (_CurrentScreenString != value)
                {
                    _CurrentScreenString = value;
                    OnChange("CurrentScreenString");
                    this.PropertyHasChanged(this, "CurrentScreenString");
                }
            }
        }

        private bool _HasError;
        public bool HasError
        {
            get { return _HasError; }
            set
            {
                if (_HasError == value)
                { return; }

                _HasError = value;
                OnChange("HasError");
            }
        }

        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (_Delete == value)
                { return; }

                _Delete = value;
                OnChange("Delete");
            }
        }

        /// <summary>
        /// Gives a fresh ID and defaults to High and Critical. Tags stays null here, so BeReplaced
        /// leaves Tag untouched until Tags is set.
        /// </summary>
        public Alarm()
        {
            ID = Guid.NewGuid();
            Condition = AlarmConditions.High;
            Priority = AlarmPriorities.Critical;
        }

        public Alarm(Tags tags)
        {
            this.Tags = tags;
            ID = Guid.NewGuid();
            Condition = AlarmConditions.High;
            Priority = AlarmPriorities.Critical;
        }

        /// <summary>
        /// Resets the editable fields to their defaults but keeps ID, Tags, CurrentScreenString,
        /// HasError and Delete. Threshold becomes 0, not null.
        /// </summary>
        public void Clear()
        {
            this.Name = string.Empty;
            this.Area = string.Empty;
            this.Tag = null;
            this.Threshold = 0;
            this.EngineeringUnits = string.Empty;
            this.Condition = AlarmConditions.High;
            this.Priority = AlarmPriorities.Critical;
            this.Type = string.Empty;
            this.Description = string.Empty;
            this.Screen = null;
        }

        public void Serialize(StringBuilder sb)
        {
            // Text fields are escaped, Tag is written as its ID, Threshold uses the invariant
            // culture (12.5 is always "12.5"), Condition and Priority are written as integers, and
            // a null Screen becomes an empty attribute.
            sb.AppendLine(string.Format("<Alarm ID=\"{0}\" Name=\"{1}\" Area=\"{2}\" Tag=\"{3}\" Threshold=\"{4}\" EngineeringUnits=\"{5}\" Condition=\"{6}\" Type=\"{7}\" Priority=\"{8}\" Description=\"{9}\" Screen=\"{10}\" />",
                ID, Injection.ChangeSpecialCharacters(Name, true), Injection.ChangeSpecialCharacters(Area, true), Tag != null ? Tag.ID.ToString() : null, Threshold != null ? Threshold.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                 Injection.ChangeSpecialCharacters(EngineeringUnits, true), (int)Condition, Injection.ChangeSpecialCharacters(Type, true), (int)Priority, Injection.ChangeSpecialCharacters(Description, true),
                 Screen != null ? Screen.ToString() : ""));

        }

        public void Deserialize(System.Xml.XmlNode node)
        {
            // The ID attribute is required; every other attribute is optional, and an absent one
            // leaves the current value in place.
            ID = new Guid(node.Attributes.GetNamedItem("ID").Value);

            System.Xml.XmlNode child = node.Attributes.GetNamedItem("Name");
            if(child != null) {
                // Passing false reverses the escaping that Serialize applies with true.
                Name = Injection.ChangeSpecialCharacters(node.Attributes.GetNamedItem("Name").Value, false);
            }

            child = node.Attributes.GetNamedItem("Area");
            if (child != null) {
                Area = Injection.ChangeSpecialCharacters(child.Value, false);
            }

            child = node.Attributes.GetNamedItem("Tag");
            if (child != null) {
                // Looks the tag up by the ID string that Serialize wrote.
                Tag = this.Tags.GetTag(child.Value);
            }

            child = node.Attributes.GetNamedItem("Threshold");
            if (child != null)
            {
                double threshold = 0;
                // An unparsable value, including the empty text written for a null Threshold,
                // leaves Threshold unchanged.
                if(double.TryParse(child.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out threshold))                    
                    Threshold = threshold;
            }

            child = node.Attributes.GetNamedItem("EngineeringUnits");
            if (child != null) {
                EngineeringUnits = Injection.ChangeSpecialCharacters(child.Value, false);
            }

            child = node.Attributes.GetNamedItem("Condition");
            if (child != null) {
                // int.Parse throws on non-numeric text. The cast accepts any integer, even one
                // that matches no named condition.
                Condition = (AlarmConditions)int.Parse(child.Value);
            }

            child = node.Attributes.GetNamedItem("Type");
            if (child != null) {
                Type = Injection.ChangeSpecialCharacters(child.Value, false);
            }

            child = node.Attributes.GetNamedItem("Priority");
            if (child != null) {
                Priority = (AlarmPriorities)int.Parse(child.Value);
            }

            child = node.Attributes.GetNamedItem("Description");
            if (child != null) {
                Description = Injection.ChangeSpecialCharacters(child.Value, false);
            }

            child = node.Attributes.GetNamedItem("Screen");
            if (child != null)
            {
                Guid guid = Guid.Empty;
                // The empty attribute written for a null Screen fails TryParse, so Screen keeps
                // its current value.
                if (Guid.TryParse(child.Value, out guid))
                {
                    Screen = guid;
                }
            }
        }

        /// <summary>
        /// Copies every field, including ID. Tag is re-resolved from the source's TagID through
        /// this alarm's own Tags, so the result refers to a tag object in this collection. Screen
        /// is copied only when the source has a non-empty value; otherwise the existing screen is
        /// kept.
        /// </summary>
        public void BeReplaced(object alarmObj)
        {
            Alarm newalarm = alarmObj as Alarm;
            if (newalarm == null)
            { return; }

            this.ID = newalarm.ID;
            this.Name = newalarm.Name;
            this.Area = newalarm.Area;
            if (this.Tags != null)
            {
                this.Tag = this.Tags.GetTag(newalarm.TagID);
            }
            this.Threshold = newalarm.Threshold;
            this.EngineeringUnits = newalarm.EngineeringUnits;
            this.Condition = newalarm.Condition;
            this.Type = newalarm.Type;
            this.Priority = newalarm.Priority;
            this.Description = newalarm.Description;
            if(newalarm.Screen != null && newalarm.Screen != Guid.Empty)
                this.Screen = newalarm.Screen;
            this.CurrentScreenString = newalarm.CurrentScreenString;
        }

        /// <summary>
        /// Same copy as BeReplaced but keeps this alarm's own ID; Alarms.IsDuplicated uses it to
        /// overwrite an existing alarm of the same name.
        /// </summary>
        public void BeReplacedWithOutID(object alarmObj)
        {
            Alarm newalarm = alarmObj as Alarm;
            if (newalarm == null)
            { return; }

            this.Name = newalarm.Name;
            this.Area = newalarm.Area;
            if (this.Tags != null)
            {
                this.Tag = this.Tags.GetTag(newalarm.TagID);
            }
            this.Threshold = newalarm.Threshold;
            this.EngineeringUnits = newalarm.EngineeringUnits;
            this.Condition = newalarm.Condition;
            this.Type = newalarm.Type;
            this.Priority = newalarm.Priority;
            this.Description = newalarm.Description;
            if (newalarm.Screen != null && newalarm.Screen != Guid.Empty)
                this.Screen = newalarm.Screen;
            this.CurrentScreenString = newalarm.CurrentScreenString;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Expects exactly ten fields in order: name, area, tag name, threshold, units, condition,
        /// type, priority, description and screen text. Any other count returns false without
        /// changes. Threshold is parsed with the current culture, unlike Deserialize. Enum.Parse
        /// accepts member names such as "High" or numeric text.
        /// </summary>
        public bool ConvertToAlarm(string[] parms)
        {
            try
            {
                if (parms == null || parms.Length != 10)
                    return false;
                this.Name = parms[0];
                this.Area = parms[1];
                this.Tag = this.Tags.GetTagByName(parms[2]);
                if (parms[3] != null)
                {
                    double threshold = 0;
                    if (double.TryParse(parms[3], out threshold))
                        this.Threshold = threshold;
                }
                this.EngineeringUnits = parms[4];
                this.Condition = (AlarmConditions)Enum.Parse(typeof(AlarmConditions), parms[5]);
                this.Type = parms[6];
                this.Priority = (AlarmPriorities)Enum.Parse(typeof(AlarmPriorities), parms[7]);
                this.Description = parms[8];
                this.CurrentScreenString = parms[9];
                return true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                return false;
            }

        }

        /// <summary>
        /// Virtual hook called from the CurrentScreenString setter so that a subclass can react.
        /// </summary>
        public virtual void PropertyHasChanged(Alarm alarm, string propertyName)
        {
            // Do nothing
        }
    }
}

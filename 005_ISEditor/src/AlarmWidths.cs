/*
 * AlarmWidths holds ten double values, one per named property, each given a fixed default in the
 * constructor. Every property works the same way: the getter returns its backing field, and the
 * setter ignores a value equal to the stored one, otherwise stores it and calls OnChange,
 * inherited from Base, with the property's name as a string literal. Nothing checks the range, so
 * zero, negative or fractional values are kept as given.
 */
using IS.Helper;

namespace IS.Editor
{
    public class AlarmWidths : Base
    {
        #region Fields

        double _Name;
        double _Area;
        double _Tag;
        double _Threshold;
        double _EngineeringUnits;
        double _Condition;
        double _Type;
        double _Priority;
        double _Description;
        double _Screen;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Defaults are assigned through the setters, not the fields. Each field starts at 0 and
        /// every default is nonzero, so OnChange runs once per property during construction, in the
        /// order written here.
        /// </summary>
        public AlarmWidths()
            :
            base()
        {
            // Name, Area, Tag, Description and Screen default to 100, while Threshold, Condition,
            // Type and Priority default to 75 and EngineeringUnits to 60.
            Name = 100;
            Area = 100;
            Tag = 100;
            Threshold = 75;
            EngineeringUnits = 60;
            Condition = 75;
            Type = 75;
            Priority = 75;
            Description = 100;
            Screen = 100;
        }

        #endregion // Constructors

        #region Public Properties

        public double Name
        {
            get { return _Name; }
            set
            {
                // Equality uses double ==, so assigning 100 to a property that already holds 100
                // calls nothing. NaN never equals itself, so assigning NaN calls OnChange every
                // time.
                if (_Name == value)
                    return;

                _Name = value;
                // The name is a plain string that a rename does not update, so each setter must
                // pass its own property's name exactly.
                OnChange("Name");
            }
        }

        public double Area
        {
            get { return _Area; }
            set
            {
                if (_Area == value)
                    return;

                _Area = value;
                OnChange("Area");
            }
        }

        public double Tag
        {
            get { return _Tag; }
            set
            {
                if (_Tag == value)
                    return;

                _Tag = value;
                OnChange("Tag");
            }
        }

        public double Threshold
        {
            get { return _Threshold; }
            set
            {
                if (_Threshold == value)
                    return;

                _Threshold = value;
                OnChange("Threshold");
            }
        }

        public double EngineeringUnits
        {
            get { return _EngineeringUnits; }
            set
            {
                if (_EngineeringUnits == value)
                    return;

                _EngineeringUnits = value;
                OnChange("EngineeringUnits");
            }
        }

        public double Condition
        {
            get { return _Condition; }
            set
            {
                if (_Condition == value)
                    return;

                _Condition = value;
                OnChange("Condition");
            }
        }

        public double Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value)
                    return;

                _Type = value;
                OnChange("Type");
            }
        }

        public double Priority
        {
            get { return _Priority; }
            set
            {
                if (_Priority == value)
                    return;

                _Priority = value;
                OnChange("Priority");
            }
        }

        public double Description
        {
            get { return _Description; }
            set
            {
                if (_Description == value)
                    return;

                _Description = value;
                OnChange("Description");
            }
        }

        public double Screen
        {
            get { return _Screen; }
            set
            {
                if (_Screen == value)
                    return;

                _Screen = value;
                OnChange("Screen");
            }
        }


        #endregion // Public Properties
    }
}

// Stand-in for the vendor's general WPF controls and helpers (Infragistics.Windows, Infragistics.Windows.Controls).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>Walks up the visual (else logical) tree from the element to the first ancestor of the type.</summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowSubclassOfType)
        {
            var current = descendant;
            while (current != null)
            {
                if (current.GetType() == type || (allowSubclassOfType && type.IsInstanceOfType(current)))
                {
                    return current;
                }
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}

namespace Infragistics.Windows.Controls
{
    /// <summary>
    /// Adds nothing to TabControl here, unlike the vendor control, which supports closable tabs.
    /// </summary>
    public class XamTabControl : TabControl
    {
    }

    /// <summary>
    /// The vendor enum also has operators such as GreaterThan and StartsWith; this stub has three.
    /// </summary>
    public enum ComparisonOperator { Equals, NotEquals, Contains }

    public class ComparisonCondition
    {
        public ComparisonCondition(ComparisonOperator op, object value)
        {
            Operator = op;
            Value = value;
        }

        public ComparisonOperator Operator { get; }
        public object Value { get; }

        public bool IsMatch(object value)
        {
            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
            var expected = Convert.ToString(Value, CultureInfo.CurrentCulture) ?? string.Empty;
            switch (Operator)
            {
                case ComparisonOperator.NotEquals:
                    return !string.Equals(text, expected, StringComparison.CurrentCultureIgnoreCase);
                case ComparisonOperator.Contains:
                    return text.IndexOf(expected, StringComparison.CurrentCultureIgnoreCase) >= 0;
                default:
                    return string.Equals(text, expected, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}

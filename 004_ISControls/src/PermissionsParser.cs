/*
 * Declares an empty class with no members, state or behaviour.
 */
using System.Windows;
using System.Windows.Markup;

namespace IS.Controls
{
    public class PermissionsParser
    {
    }
}

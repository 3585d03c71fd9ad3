/*
 * Walks an object graph by reflection and replaces each Tag-typed property value with the variable
 * from the supplied list that has the same ID. Shapes loaded with tag references then point at
 * live variables.
 */
using System.Linq;
using System.Windows;
using System.Reflection;

using IS.Core;
using IS.Communication;
using IS.Controls;
using IS.Helper;

using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Runtime
{
    public class ISCanvasShapeSetter
    {
        public static void SetVariables(object obj, Variables variables)
        {
            if (obj == null) return;
            foreach (var p in obj.GetType().GetProperties())
            {
                // A property whose type is not Tag is followed only if its type derives from Base
                // and is neither a core Variable nor Variables; every other such property is
                // skipped.
                if (typeof(Tag).IsAssignableFrom(p.PropertyType) == false)
                {
                    if (typeof(Base).IsAssignableFrom(p.PropertyType))
                    {
                        if (typeof(IS.Core.Variable).IsAssignableFrom(p.PropertyType) || typeof(IS.Core.Variables).IsAssignableFrom(p.PropertyType))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                    // An indexer makes GetValue throw TargetParameterCountException and is
                    // ignored. A null value ends the recursion at the null check at the top of the
                    // call.
                    try
                    {
                        SetVariables(p.GetValue(obj, null), variables);
                    }
                    catch (TargetParameterCountException) //property has parameters. Skip it.
                    { }
                }
                var tag = p.GetValue(obj, null) as Tag;
                if (tag != null && variables != null)
                {
                    // If several variables share an ID, the first one wins; if none matches, the
                    // property keeps its original tag.
                    var v = variables.FirstOrDefault(tx => tx.ID == tag.ID);
                    if (v != null)
                    {
                        p.SetValue(obj, v, null);
                    }
                }
            }
        }
    }
}

using System;
using System.Reflection;

namespace IS.Helper.Localisation
{
    public static class LanguageDictionary
    {
        private static readonly Type _Resource = Type.GetType("AspenTech.AspenOperatorTraining.Localization.AOTResource, AspenTech.AspenOperatorTraining.Localization");

        /// <summary>
        /// The text of a resource key (e.g. "PROGRAM_NAME"); a text that is no key comes back as
        /// it is.
        /// </summary>
        public static string Translate(string key)
        {
            if (string.IsNullOrEmpty(key) || _Resource == null)
            {
                return key;
            }
            var property = _Resource.GetProperty(key, BindingFlags.Public | BindingFlags.Static);
            var text = property == null ? null : property.GetValue(null, null) as string;
            return text ?? key;
        }
    }
}

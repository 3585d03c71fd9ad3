using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace IS.Helper
{
    /// <summary>
    /// Description looked up by key in the resources of a generated resource class; the key
    /// itself when the resources lack it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _ResourceKey;
        private readonly Type _ResourceType;

        public LocalizableDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _ResourceKey = resourceKey;
            _ResourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                var property = _ResourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var resources = property == null ? null : property.GetValue(null, null) as ResourceManager;
                var text = resources == null ? null : resources.GetString(_ResourceKey);
                return text ?? _ResourceKey;
            }
        }
    }
}

/*
 * Marks a property with a display name that PluginConfig copies into SoundConfig.Name.
 */
using System;

namespace Resto.Front.Api.DigitalVoice.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class PropertyNameAttribute : Attribute
    {
        public string Name { get; }
        public PropertyNameAttribute(string name) => Name = name;
    }
}

/*
 * Defines the plugin settings root and names the SoundConfig objects reachable through its
 * properties. The constructor installs a default V1 and names its sound configs. When
 * Newtonsoft.Json later replaces Versions during loading, the OnDeserialized callback walks the
 * object graph again so the loaded configs get names too. A name comes from PropertyNameAttribute
 * when present, otherwise from the property name.
 */
using Newtonsoft.Json;
using Resto.Front.Api.DigitalVoice.Converters;
using Resto.Front.Api.DigitalVoice.Attributes;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Resto.Front.Api.DigitalVoice.Models.Configs
{
    internal interface IPluginConfig
    {
        bool IsEnabled { get; set; }
        IVersion Versions { get; set; }
    }

    public interface IVersion
    {
        string VersionType { get; set; }
    }

    /// <summary>
    /// Класс настроек программы
    /// </summary>
    public class PluginConfig : IPluginConfig
    {
        #region Properties
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Версия конфига плагина
        /// </summary>
        [JsonConverter(typeof(VersionConverter))]
        public IVersion Versions { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Deserialization sets properties only after this constructor runs and replaces the
        /// default V1 objects named here, so the loaded ones are named again once it is done.
        /// </summary>
        public PluginConfig()
        {
            if (Versions == null)
            {
                Versions = new V1();
            }

            AssignSoundConfigNames(this);

            foreach (var property in GetType().GetProperties())
            {
                if (typeof(SoundConfig).IsAssignableFrom(property.PropertyType))
                {
                    var config = property.GetValue(this) as SoundConfig;
                    if (config != null)
                    {
                        var nameAttr = property.GetCustomAttributes(typeof(PropertyNameAttribute), false).FirstOrDefault() as PropertyNameAttribute;
                        config.Name = nameAttr?.Name ?? property.Name;
                    }
                }
            }

        }

        /// <summary>
        /// Json.NET calls this after it sets the properties, so names reach the SoundConfig objects
        /// built from JSON.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            AssignSoundConfigNames(this);
        }

        /// <summary>
        /// Recursively visits public instance properties. A SoundConfig-typed property is named,
        /// while any other property that is neither primitive nor string is descended into. Through
        /// Versions this reaches the runtime V1, then BalanserConfig, KitchenOrderConfig and
        /// DeliveryOrderConfig.
        /// </summary>
        private void AssignSoundConfigNames(object obj)
        {
            // A null value ends the descent, for example a property left null by the loaded JSON.
            if (obj == null) return;

            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = prop.GetValue(obj);

                if (typeof(SoundConfig).IsAssignableFrom(prop.PropertyType))
                {
                    var soundConfig = value as SoundConfig;
                    if (soundConfig != null)
                    {
                        var nameAttr = prop.GetCustomAttributes(typeof(PropertyNameAttribute), false)
                            .FirstOrDefault() as PropertyNameAttribute;
                        // Example: BalanserConfig.WaitingStateOrder is named "Ожидает" from its
                        // attribute.
                        soundConfig.Name = nameAttr?.Name ?? prop.Name;
                    }
                }
                else if (!prop.PropertyType.IsPrimitive && prop.PropertyType != typeof(string))
                {
                    AssignSoundConfigNames(value);
                }
            }
        }
        #endregion
    }
}

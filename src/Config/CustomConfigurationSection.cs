/*
 * Base for configuration sections that adds reflection-driven access on top of
 * ConfigurationSection, so properties can be listed, read, written and reset by name instead of
 * through typed accessors. The constructor gathers validator attributes into a lookup that
 * Validate consults. SetSingleSystemConfigData converts an incoming value to the property's type
 * before assigning it. RestoreDefaults compares each declared property with its attribute default
 * and, when anything differs, saves through the AppConfig singleton, which then reloads the file.
 * LogValues reports each element property and where its value came from.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace TorroVo.Config
{
    /// <summary>
    /// Custom section of the application configuration file.
    /// Handles serves common features of all concrete sections implementations:
    /// Validation, defult values etc.
    /// </summary>
    public class CustomConfigurationSection : ConfigurationSection
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a CLR property name to the validator taken from its attribute; it is filled once in
        /// the constructor and read only by Validate.
        /// </summary>
        protected Dictionary<string, ConfigurationValidatorBase> _validatorsDict;
        /// <summary>
        /// DeclaredOnly limits lookups to properties declared on the concrete subclass, so members
        /// inherited from ConfigurationSection and from this base are left out.
        /// </summary>
        protected BindingFlags _reflectionFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
        protected BindingFlags _reflectionNonPublicflags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic;

        // Constructor
        public CustomConfigurationSection()
        {
            _validatorsDict = new Dictionary<string, ConfigurationValidatorBase>();
            // No binding flags here, so inherited public properties are scanned too; only those
            // with a validator attribute, such as IntegerValidator or CallbackValidator, are added
            // to the dictionary.
            var properties = this.GetType().GetProperties();
            foreach (var p in properties)
            {
                var configValidatorAttr = Attribute.GetCustomAttribute(p, typeof(ConfigurationValidatorAttribute)) as ConfigurationValidatorAttribute;
                if (configValidatorAttr != null)
                {
                    // The key is the CLR property name; in SystemConfig each one matches its XML
                    // attribute name, e.g. "syslogPort".
                    _validatorsDict.Add(p.Name, configValidatorAttr.ValidatorInstance);
                }
            }
        }

        #region  Section Properties

        public PropertyInfo[] GetConfigurablePropeties()
        {
            PropertyInfo[] props = this.GetType().GetProperties(_reflectionFlags);
            List<PropertyInfo> retVal = new List<PropertyInfo>(props.Length);
            foreach(PropertyInfo p in props)
            {
                // Obsolete properties are left out of the returned list but can still be read by
                // name.
                if (Attribute.GetCustomAttribute(p, typeof(ObsoleteAttribute)) == null)
                {
                    retVal.Add(p);
                }
            }

            return retVal.ToArray();
        }
        /// <summary>
        /// Same Obsolete filter as above, applied to non-public declared properties.
        /// </summary>
        public PropertyInfo[] GetConfigurableNonPublicPropeties()
        {
            PropertyInfo[] props = this.GetType().GetProperties(_reflectionNonPublicflags);
            List<PropertyInfo> retVal = new List<PropertyInfo>(props.Length);
            foreach (PropertyInfo p in props)
            {
                if (Attribute.GetCustomAttribute(p, typeof(ObsoleteAttribute)) == null)
                {
                    retVal.Add(p);
                }
            }

            return retVal.ToArray();
        }

        public PropertyInfo GetConfigurablePropety(string name)
        {
            return this.GetType().GetProperty(name, _reflectionFlags);
        }

        public object GetValue(string name)
        {
            // An unknown or non-public name makes GetProperty return null, so this call fails with
            // NullReferenceException rather than ArgumentException.
            return this.GetType().GetProperty(name, _reflectionFlags).GetValue(this, null);
        }

        public void SetValue(string name, object value)
        {
            // The value must already have the property's type; unlike SetSingleSystemConfigData,
            // nothing is converted here.
            this.GetType().GetProperty(name, _reflectionFlags).SetValue(this, value, null);
        }

        #endregion

        #region Values setting and validation

        public void SetSingleSystemConfigData(string property, object value)
        {
            try
            {
                // Looked up without binding flags, so unlike GetValue this also finds inherited
                // public properties.
                PropertyInfo prop = this.GetType().GetProperty(property);
                if (prop == null)
                {
                    // The section name in messages and logs is the literal "System" whatever the
                    // subclass.
                    throw new ArgumentException(string.Format("invalid property: '{0}' of section '{1}'",
                        property, "System"));
                }

                object convertedValue;
                if (prop.PropertyType.IsEnum)
                {
                    // Enum.Parse also accepts numeric strings, so "7" parses even when no member
                    // has that value; IsDefined then rejects it.
                    convertedValue = Enum.Parse(prop.PropertyType, value.ToString());
                    if (!Enum.IsDefined(prop.PropertyType, convertedValue))
                    {
                        throw new ArgumentException($"Cannot convert '{value.ToString()}' to '{prop.PropertyType.Name}'");
                    }
                }
                else
                {
                    // Example: the string "5061" becomes the int 5061 for an int property, while
                    // "abc" throws FormatException.
                    convertedValue = Convert.ChangeType(value, prop.PropertyType);
                }

                // The setter writes through the base indexer; this method does not call Validate
                // itself.
                prop.SetValue(this, convertedValue, null);
                log.Info("SetConfigData: setting {0}.{1}={2}", "System", property, value.ToString());
            }
            catch (Exception ex)
            {
                // Logged at Warn and rethrown, so the caller still gets the original exception.
                log.Warn(ex, "SetConfigData error");
                throw;
            }
        }
        public virtual object GetDefaultValue(string propertyName)
        {
            PropertyInfo prop = this.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                // Only the ConfigurationProperty attribute is consulted; a property without one,
                // or a name that is not found, yields null.
                ConfigurationPropertyAttribute configDefaultValueAttr = Attribute.GetCustomAttribute(prop, typeof(ConfigurationPropertyAttribute))
                    as ConfigurationPropertyAttribute;
                if (configDefaultValueAttr != null)
                {
                    return configDefaultValueAttr.DefaultValue;
                }
            }

            return null;
        }

        public void Validate(string propertyName, object value)
        {
            // Properties with no validator attribute pass unchecked; a registered validator
            // reports a bad value by throwing.
            if (_validatorsDict.TryGetValue(propertyName, out var validator ))
            {
                validator.Validate(value);
            }
        }
        #endregion

        #region Misc
        public void LogValues()
        {
            string sectionName = SectionInformation.Name;
            // ElementInformation.Properties covers every configuration property of the element,
            // not just the reflected public ones.
            var collection = this.ElementInformation.Properties;

            log.Debug("Configuration section: '{0}' source: '{1}'", sectionName, ElementInformation.Source);
            foreach (PropertyInformation propInfo in collection)
            {
                var pName = propInfo.Name;
                var pValue = propInfo.Value;

                // Default origin means the file left the attribute out, so the value is logged
                // only at Debug.
                if (propInfo.ValueOrigin == PropertyValueOrigin.Default)
                {
                    log.Debug("'{0}.{1}'='{2}' (default value)", sectionName, pName, pValue);
                }
                else if (!propInfo.Value.Equals(propInfo.DefaultValue))
                {
                    // Set in the file and different from the default: e.g. outboundPort 5080
                    // against its default 5060 is logged here at Info.
                    log.Info("'{0}.{1}'='{2}' (overriding default value '{3}')", sectionName, pName, pValue, propInfo.DefaultValue);
                }
                else
                {
                    log.Info("'{0}.{1}'='{2}' (explicit configured value is equal to default value)", sectionName, pName, pValue);
                }
            }
        }
        #endregion

        public void RestoreDefaults()
        {
            try
            {
                bool changed = false;
                // Only declared public properties are checked, and each needs a
                // ConfigurationProperty attribute to supply a default.
                foreach (var thisProp in this.GetType().GetProperties(_reflectionFlags))
                {
                    var configDefaultValueAttr = thisProp.GetCustomAttribute<ConfigurationPropertyAttribute>();
                    if (configDefaultValueAttr != null)
                    {
                        var defaultValue = configDefaultValueAttr.DefaultValue;
                        var currentValue = thisProp.GetValue(this);
                        // Boxed defaults compare by value, so a default int 5060 equals a current
                        // 5060 and nothing is written.
                        if (!defaultValue.Equals(currentValue))
                        {
                            log.Warn($"Restoring '{thisProp.Name}' value from '{currentValue}' to '{defaultValue}'");
                            thisProp.SetValue(this, defaultValue);
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    // Save writes the singleton's configuration object and then reloads it,
                    // replacing AppConfig.Instance.SystemConfig with a fresh instance, so a
                    // reference to this one no longer reflects the file.
                    AppConfig.Instance.Save();
                    log.Warn("Saved changes. You should probably restart application");
                }
                else
                {
                    log.Info("All properties already have default values");
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to restore defaults");
                throw;
            }
        }
    }
}

/*
 * Picks a string converter for an entity property by the CLR type of the property's definition.
 * AddConverter reads configuration nodes, resolves the type named in an attribute, checks that it
 * implements IPropertyDefinition, and has the factory build the converter from the same node.
 * Every converter must be registered before Convert is called.
 */
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Failures;
using Sitecore.Diagnostics;
using Sitecore.Exceptions;
using Sitecore.Xml;
using System;
using System.Collections.Generic;
using System.Xml;
using Stylelabs.M.Sdk.Contracts.Base;

namespace Sitecore.Connector.CMP.Conversion
{
    public class CmpConverterMapper : ICmpConverterMapper
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a definition type does not match its base
        /// type's converter.
        /// </summary>
        private readonly Dictionary<Type, IPropertyValueConverter> _convertersConfiguration = new Dictionary<Type, IPropertyValueConverter>();
        private readonly BaseFactory _factory;
        /// <summary>
        /// Static, so each new instance overwrites the settings seen by all instances.
        /// </summary>
        private static CmpSettings _settings;

        public CmpConverterMapper(BaseFactory factory, CmpSettings settings)
        {
            _factory = factory;
            _settings = settings;
        }

        public void AddConverter(XmlNode configNode)
        {
            var propertyDefinitionType = XmlUtil.GetAttribute(_settings.PropertyDefinitionTypeAttributeName, configNode);
            Assert.IsNotNullOrEmpty(propertyDefinitionType, $"{_settings.FieldConverterMapperName}: {_settings.PropertyDefinitionTypeAttributeName} attribute must not be empty.");
            // With throwOnError false, an unresolvable name gives null and leads to the
            // ConfigurationException below. A name that is not assembly-qualified is searched only
            // in the calling assembly and the core library.
            var propertyDefinitionClrType = Type.GetType(propertyDefinitionType, false);
            if (propertyDefinitionClrType == null || !typeof(IPropertyDefinition).IsAssignableFrom(propertyDefinitionClrType))
            {
                throw new ConfigurationException($"{_settings.FieldConverterMapperName}: {_settings.PropertyDefinitionTypeAttributeName} attribute contains a type that cannot be either loaded or does not inherit {typeof(IPropertyDefinition).AssemblyQualifiedName}");
            }
            var converter = _factory.CreateObject<IPropertyValueConverter>(configNode);
            // Registering a second converter for the same type throws ArgumentException from the
            // dictionary.
            _convertersConfiguration.Add(propertyDefinitionClrType, converter);
        }

        public string Convert(IEntityDefinition entityDefinition, string propertyName, object propertyValue)
        {
            var propertyDefinition = entityDefinition.GetPropertyDefinition(propertyName);
            if (propertyDefinition == null)
            {
                throw new FieldImportException($"The property '{propertyName}' is not found in entity definition '{entityDefinition.Name}'.");
            }

            if (!_convertersConfiguration.TryGetValue(propertyDefinition.GetType(), out var converter))
            {
                throw new NotSupportedException($"The property '{propertyName}' defined as {propertyDefinition.GetType().AssemblyQualifiedName} is not supported.");
            }

            return converter.Convert(propertyValue);
        }
    }
}

/*
 * Fills a settings object from an XML document by reflection, and separately checks such XML
 * against a settings type. Read and ReadFromText load the XML, then GetXmlDoc passes every Section
 * element that has a name attribute to ReadParamFromSection. That method matches name attributes
 * to property names, recurses into nested elements, and converts value attributes through
 * ConvertEnum or ConvertTypes; List properties are filled one item at a time through
 * DeserializeListObjects. CheckAllParametersInXmlBySettings instead builds a Param tree and
 * compares it with the type's properties, collecting messages in a SettingsErrorInfo rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Brarovo.Front.Api.IxleMex.Common.Attributes;
using Brarovo.Front.Api.IxleMex.Common.Models;

namespace Brarovo.Front.Api.Lightning.Domain.Helpers
{
    public static class SettingsReader
    {
        private const string SectionElement = "Section";

        /// <summary>
        /// Sets properties on pluginConfig and also returns the loaded document. A missing file
        /// raises FileNotFoundException with the path as its message.
        /// </summary>
        public static XmlDocument Read<T>(string settingsFilePath, T pluginConfig)
        {
            if (!File.Exists(settingsFilePath))
            {
                throw new FileNotFoundException(settingsFilePath);
            }
            
            var xDoc = new XmlDocument();
            xDoc.Load(settingsFilePath);
            return GetXmlDoc(xDoc, pluginConfig);
        }

        /// <summary>
        /// Same as Read, but settingsFile is XML text rather than a path; malformed text makes
        /// LoadXml throw XmlException.
        /// </summary>
        public static XmlDocument ReadFromText<T>(string settingsFile, T pluginConfig)
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(settingsFile);
            return GetXmlDoc(xDoc, pluginConfig);
        }

        /// <summary>
        /// Throws when the document has no Section element at all, while a Section without a name
        /// attribute is skipped silently. Sections are handled in document order, so when two
        /// sections map to the same non-list property the later one wins, because each call assigns
        /// a freshly built object.
        /// </summary>
        private static XmlDocument GetXmlDoc<T>(XmlDocument xmlDoc, T pluginConfig)
        {
            // The lookup is case-sensitive and spans the whole document, so a Section nested in
            // another Section is also passed here with the root config, and its name is resolved
            // against the root type's properties.
            var nodeCollection = xmlDoc.GetElementsByTagName(SectionElement);
            if (nodeCollection.Count == 0)
            {
                throw new ArgumentException($"[{nameof(SettingsReader)}::Read] Section not found.");
            }

            foreach (XmlNode childrenNodeSection in nodeCollection)
            {
                if (childrenNodeSection.NodeType == XmlNodeType.Comment) continue;

                var nameSection = childrenNodeSection.Attributes?["name"];
                if (nameSection == null) continue;

                ReadParamFromSection(childrenNodeSection, pluginConfig);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Maps a CLR type name (Type.Name, e.g. "Int32", not "int") to a parsed value, returning
        /// null on parse failure; callers treat null as "leave the property unchanged". For example
        /// ("Int32", "42") gives 42 and ("Int32", "4.2") gives null. Decimal and Double parse with
        /// the invariant culture and NumberStyles.Any, so "1,000.5" gives 1000.5 on any machine.
        /// </summary>
        private static object ConvertTypes(string typeName, object attributeValue)
        {
            object nodeValue = null;
            var strVal = (string) attributeValue;
            switch (typeName)
            {
                case "String":
                    nodeValue = string.IsNullOrWhiteSpace(strVal) ? null : strVal;
                    break;
                case "UInt16":
                    if (UInt16.TryParse(strVal, out var numUint16))
                    {
                        nodeValue = numUint16;
                    }
                    break;
                case "Byte":
                    if (Byte.TryParse(strVal, out var numByte))
                    {
                        nodeValue = numByte;
                    }
                    break;

                case "Int32":
                    if (Int32.TryParse(strVal, out var numInt32))
                    {
                        nodeValue = numInt32;
                    }
                    break;

                // Пример: "isEnable" value = "<Param name="isEnable" type="Boolean" value="False" />"
                case "Boolean":
                    if (Boolean.TryParse(strVal, out var boolValue))
                    {
                        nodeValue = boolValue;
                    }
                    break;

                // Пример: "PollingDelayInMs" value = "<Param name="PollingDelayInMs" type="Decimal" value="100" />" 
                case "Decimal":
                    if (decimal.TryParse(attributeValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalValue))
                    {
                        nodeValue = decimalValue;
                    }
                    break;
                case "Double":
                    if (double.TryParse(attributeValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleValue))
                    {
                        nodeValue = doubleValue;
                    }
                    break;
                // Any name not listed throws, including nullable types (Name "Nullable`1"); enums
                // have to be routed to ConvertEnum before reaching here.
                default:
                    throw new ArgumentException(string.Format("When read setting find bad data type='{0}', value = '{1}'",
                        typeName,
                        attributeValue));
            }

            return nodeValue;
        }

        /// <summary>
        /// Calls Add by reflection on the list already held by the named property, so the list
        /// object itself is not replaced here. An unknown property name throws ArgumentException,
        /// while a property type without an Add method is silently ignored.
        /// </summary>
        private static void AddToCurrentList(object pluginConfig, string attributeName, object itemValue)
        {
            var prop = pluginConfig.GetType().GetProperty(attributeName);
            if (prop == null)
            {
                throw new ArgumentException(string.Format("When read setting find bad data for='{0}', value = '{1}'",
                    attributeName,
                    itemValue));
            }

            var instance = prop.GetValue(pluginConfig, null);
            var methodAdd = prop.PropertyType.GetMethod("Add");
            methodAdd?.Invoke(instance, new[] {itemValue});
        }

        /// <summary>
        /// Non-sealed property types (classes, including List&lt;T&gt;) get their child elements
        /// read recursively; sealed ones (string, numbers, enums) take the value attribute of the
        /// element itself. Names with no matching property on config are ignored.
        /// </summary>
        private static void ReadParamFromSection(XmlNode parentNode, object config)
        {
            var parentNodeAttributes = parentNode.Attributes;
            // Text nodes reached through the recursion below have no attributes and stop here.
            if (parentNodeAttributes == null) return;
            var nameSection = parentNodeAttributes["name"].Value;

            var propertySection = config.GetType().GetProperty(nameSection);
            if (propertySection == null) return;

            var propertySectionType = propertySection.PropertyType;
            if (!propertySectionType.IsSealed)
            {
                // The parameterless constructor supplies the defaults through property
                // initializers. Whatever the property held before is discarded once this instance
                // is assigned at the end.
                var instanceSection = Activator.CreateInstance(propertySectionType);
                foreach (XmlNode childrenNode in parentNode.ChildNodes)
                {
                    if (childrenNode.NodeType == XmlNodeType.Comment) continue;

                    // A child element not named param (in any letter case) is read as a nested
                    // section against the new instance, so nesting in the XML mirrors nesting of
                    // objects.
                    if (childrenNode.Name.ToLower() != "param")
                    {
                        ReadParamFromSection(childrenNode, instanceSection);
                        continue;
                    }

                    var childNodeAttributes = childrenNode.Attributes;
                    // When the section property is itself a list (type name "List`1"), each param
                    // is appended directly to the list already on config. For example, <Param
                    // name="Timeout" value="504"/> under a List<ExternalException> property adds
                    // an item whose Name is "Timeout" and Value is "504".
                    if (propertySectionType.Name == typeof(List<>).Name)
                    {
                        DeserializeListObjects(propertySection, childNodeAttributes, config);
                        continue;
                    }

                    var paramSectionName = childNodeAttributes["name"].Value;
                    var propertyParam = instanceSection.GetType().GetProperty(paramSectionName);
                    if(propertyParam == null) continue;

                    var propertyParamType = propertyParam.PropertyType;
                    if (propertyParamType.Name == typeof(List<>).Name)
                    {
                        DeserializeListObjects(propertyParam, childNodeAttributes, instanceSection);
                        continue;
                    }

                    // Without a value attribute, or when conversion yields null, the property
                    // keeps its initializer default.
                    var valueStr = childNodeAttributes["value"]?.Value;
                    if (valueStr == null) continue;

                    var valueNode = propertyParamType.IsEnum
                                ? ConvertEnum(propertyParam, valueStr)
                                : ConvertTypes(propertyParamType.Name, valueStr);

                    if (valueNode == null) continue;
                    propertyParam.SetValue(instanceSection, valueNode);
                }

                // For list sections the items already went into config's existing list, so the
                // temporary instance is dropped instead of replacing that list.
                if (propertySectionType.Name == typeof(List<>).Name) return;
                propertySection.SetValue(config, instanceSection);
            }
            else
            {
                if (propertySectionType.Name == typeof(List<>).Name)
                {
                    foreach (XmlNode childrenNode in parentNode.ChildNodes)
                    {
                        DeserializeListObjects(propertySection, childrenNode.Attributes, config);
                    }
                }

                // A scalar reads the element's own value attribute, as in <Section name="X"
                // value="5"/>; a missing or unconvertible value leaves config unchanged.
                var valueParamStr = parentNodeAttributes["value"]?.Value;
                if (valueParamStr == null) return;

                var valueParamNode = propertySectionType.IsEnum
                            ? ConvertEnum(propertySection, valueParamStr)
                            : ConvertTypes(propertySectionType.Name, valueParamStr);

                if (valueParamNode == null) return;
                propertySection.SetValue(config, valueParamNode);
            }
        }

        /// <summary>
        /// Matches member names ignoring case, so "medium" matches a Medium member; Enum.Parse also
        /// accepts numeric text. Any parse exception becomes null.
        /// </summary>
        private static object ConvertEnum(PropertyInfo property, string attributeValue)
        {
            var enumType = property.PropertyType;
            try
            {
                return Enum.Parse(enumType, attributeValue, true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void DeserializeListObjects(PropertyInfo property, XmlAttributeCollection nodeAttributes, object config)
        {
            var propertyListType = property.PropertyType.GetGenericArguments().First();

            object itemValue = null;
            // With two or more attributes and a sealed element type, the item is the converted
            // value attribute, e.g. <Param name="x" value="7"/> adds 7 to a List<int>; otherwise
            // the attributes are mapped onto a new object. A null item is not added.
            if (nodeAttributes.Count >= 2 && propertyListType.IsSealed)
            {
                var valueNode = nodeAttributes["value"]?.Value;
                if (valueNode == null) return;

                itemValue = ConvertTypes(propertyListType.Name, valueNode);
            }
            else
            {
                itemValue = DeserializeAttributesToObject(propertyListType, nodeAttributes);
            }
                
            if (itemValue != null)
            {
                AddToCurrentList(config, property.Name, itemValue);
            }

        }

        /// <summary>
        /// Fills each public property from the attribute named by the property name in lower case.
        /// Attribute lookup is case-sensitive, so a MinVal property needs "minval". Attributes
        /// without a matching property are ignored, and unconvertible values leave the default.
        /// </summary>
        private static object DeserializeAttributesToObject(Type type, XmlAttributeCollection nodeAttributes)
        {
            var instance = Activator.CreateInstance(type);
            var properties = type.GetProperties();
            foreach (var prop in properties)
            {
                var propName = prop.Name.ToLower();
                if (nodeAttributes[propName] == null) continue;
                var valueStr = nodeAttributes[propName].Value;
                var valueNode = prop.PropertyType.IsEnum
                    ? ConvertEnum(prop, valueStr)
                    : ConvertTypes(prop.PropertyType.Name, valueStr);

                if (valueNode != null)
                {
                    prop.SetValue(instance, valueNode);
                }
            }
            return instance;
        }

        /// <summary>
        /// Builds a Param tree from each named child of xml and compares it with the public
        /// properties of typeSettings. Problems are returned rather than thrown, though a property
        /// type that ConvertTypes does not support still throws.
        /// </summary>
        public static SettingsErrorInfo CheckAllParametersInXmlBySettings(Type typeSettings, XmlNode xml, string fileName)
        {
            var allParamsOfXml = new List<Param>();
            foreach (var child in xml.ChildNodes)
            {
                var param = GetAllParamFromXml((XmlNode)child);
                if (param != null)
                {
                    allParamsOfXml.Add(param);
                }
            }

            return ExistsParamsOfTypeInXml(typeSettings, allParamsOfXml, fileName);
        }

        /// <summary>
        /// Handles one level. Every property not marked IgnoreCheck must appear by exact,
        /// case-sensitive name among paramsOfXml, or a ParamIsNotFound error is recorded. Each
        /// param matching such a property then has its value validated and its children checked
        /// against that property's type. Params matching no property, or only an IgnoreCheck
        /// property, produce no message.
        /// </summary>
        private static SettingsErrorInfo ExistsParamsOfTypeInXml(Type type, List<Param> paramsOfXml, string filename)
        {
            var settingsErrors = new SettingsErrorInfo();
            var curParams = paramsOfXml.Select(p => p.Name);
            var properties = type.GetProperties().Where(p => !p.CustomAttributes.Any(x => x.AttributeType == typeof(IgnoreCheckAttribute)));
            var propertyNames = properties.Select(p => p.Name).ToList();
            var notContainsParams = propertyNames.Where(pn => !curParams.Contains(pn)).ToList();

            if (notContainsParams.Any())
            {
                foreach (var prop in notContainsParams)
                {
                    settingsErrors.Errors.Add(new SettingsErrorInfo.ErrorInfo
                    {
                        Type = SettingsErrorInfo.TypeError.ParamIsNotFound,
                        Message = "Параметр " + prop + " не найден в файле конфигурации " + filename + "."
                    });
                }
            }

            foreach (var param in paramsOfXml)
            {
                var property = properties.FirstOrDefault(prop => prop.Name == param.Name);
                if (property != null && property.PropertyType.Name != typeof(List<>).Name)
                {
                    // Values are checked only for IsParam entries on properties without
                    // IgnoreValue. A value that was missing or whitespace-only arrives here empty
                    // and is an error.
                    if (param.IsParam && !property.CustomAttributes.Any(x => x.AttributeType == typeof(IgnoreValueAttribute)))
                    {
                        if (String.IsNullOrEmpty(param.Value))
                        {
                            settingsErrors.Errors.Add(new SettingsErrorInfo.ErrorInfo
                            {
                                Type = SettingsErrorInfo.TypeError.ValueIsNotCorrect,
                                Message = "Некорректное значение параметра " + param.Name + " в файле конфигурации " + filename + "."
                            });
                            continue;
                        }

                        var valueParam = property.PropertyType.IsEnum
                            ? ConvertEnum(property, param.Value)
                            : ConvertTypes(property.PropertyType.Name, param.Value);


                        // The continue skips the child check below for this param.
                        if (valueParam == null)
                        {        
                            settingsErrors.Errors.Add(new SettingsErrorInfo.ErrorInfo
                            {
                                Type = SettingsErrorInfo.TypeError.ValueIsNotCorrect,
                                Message = "Некорректное значение параметра " + param.Name + " в файле конфигурации " + filename + "." 
                            });
                            continue;
                        }

                        // Limit breaches only add warnings. For example, an int of 150 against an
                        // IntMaxValue of 100 goes to Warnings, not Errors.
                        if (valueParam is int intParam)
                        {
                            var maxValueAttr = property.GetCustomAttribute<IntMaxValueAttribute>(false);
                            if (maxValueAttr != null && intParam > maxValueAttr.MaxCount)
                            {
                                settingsErrors.Warnings.Add(new SettingsErrorInfo.ErrorInfo
                                {
                                    Type = SettingsErrorInfo.TypeError.PropertyWarning,
                                    Message = $"Некорректное значение параметра {param.Name} в файле конфигурации {filename}. " +
                                              $"Значение не должно превышать {maxValueAttr.MaxCount}"
                                });
                            }
                        }

                        if (valueParam is string strParam)
                        {
                            var maxLengthAttr = property.GetCustomAttribute<StringMaxLengthAttribute>(false);
                            if (maxLengthAttr != null && strParam.Length > maxLengthAttr.MaxLength)
                            {
                                settingsErrors.Warnings.Add(new SettingsErrorInfo.ErrorInfo
                                {
                                    Type = SettingsErrorInfo.TypeError.PropertyWarning,
                                    Message = $"Некорректное значение параметра {param.Name} в файле конфигурации {filename}. " +
                                              $"Значение не должно превышать {maxLengthAttr.MaxLength}"
                                });
                            }
                        }
                    }

                    // Nested entries are validated recursively against the property's type, and
                    // their messages are merged into this level's lists.
                    if (param.Children.Count > 0)
                    {
                        var childrenErrors = ExistsParamsOfTypeInXml(property.PropertyType, param.Children, filename);
                        settingsErrors.Errors.AddRange(childrenErrors.Errors);
                        settingsErrors.Warnings.AddRange(childrenErrors.Warnings);
                    }
                }
                else if (property != null && property.PropertyType.Name == typeof(List<>).Name)
                {
                    // For list properties, only StringMaxLength is enforced, applied to each child
                    // value.
                    var maxLengthAttr = property.GetCustomAttribute<StringMaxLengthAttribute>(false);
                    if (maxLengthAttr != null)
                    {
                        foreach (var child in param.Children)
                        {
                            if (child.IsParam && child.Value.Length > maxLengthAttr.MaxLength)
                            {
                                settingsErrors.Warnings.Add(new SettingsErrorInfo.ErrorInfo
                                {
                                    Type = SettingsErrorInfo.TypeError.PropertyWarning,
                                    Message = $"Некорректное значение параметра {param.Name} в файле конфигурации {filename}. " +
                                              $"Длина текста не должна превышать {maxLengthAttr.MaxLength}"
                                });
                            }
                        }
                    }
                }
            }
            
            return settingsErrors;
        }

        /// <summary>
        /// Returns null for comments and for nodes without a non-blank name attribute, such as text
        /// nodes; their whole subtree is then left out of the tree.
        /// </summary>
        private static Param GetAllParamFromXml(XmlNode xml)
        {
            Param param = null;
            if (xml.NodeType != XmlNodeType.Comment)
            {
                var name = xml.Attributes?["name"]?.Value;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    param = new Param();
                    param.Name = name;

                    var value = xml.Attributes?["value"]?.Value;
                    // A node counts as a param if it is named param in any letter case or carries
                    // a non-blank value, so <Section name="A" value="1"/> is validated as a value.
                    if (xml.Name.ToLower() == "param" || !string.IsNullOrWhiteSpace(value))
                    {
                        param.IsParam = true;
                    }

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        param.Value = value;
                    }

                    foreach (var childrenNode in xml.ChildNodes)
                    {
                        var child = GetAllParamFromXml((XmlNode)childrenNode);
                        if (child != null)
                        {
                            param.Children.Add(child);
                        }
                    }
                }
            }

            return param;
        }

        private class Param
        {
            public bool IsParam = false;
            public string Name = string.Empty;
            public string Value = string.Empty;
            public List<Param> Children = new List<Param>();
        }
    }
}

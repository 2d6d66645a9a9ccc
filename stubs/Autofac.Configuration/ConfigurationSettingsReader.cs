// Stand-in for Autofac.Configuration's ConfigurationSettingsReader and SectionHandler: an Autofac
// module that reads an app.config section
// <components><component type="..." service="..."><properties><property name=".." value=".."/>
// and registers each component type as its service, with the properties set on the instance.
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using Autofac.Core;

namespace Autofac.Configuration
{
    /// <summary>The handler that the &lt;section&gt; declaration names: hands the section XML back.</summary>
    public class SectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }

    public class ConfigurationSettingsReader : Module
    {
        private readonly string m_sSectionName;

        public ConfigurationSettingsReader(string sectionName)
        {
            m_sSectionName = sectionName;
        }

        /// <summary>
        /// Only component elements with type, service and properties are read here. Autofac's own
        /// reader also handles modules, files, constructor parameters and component settings such
        /// as instance scope.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            XmlNode tSection = ConfigurationManager.GetSection(m_sSectionName) as XmlNode;
            if (tSection == null)
                throw new ConfigurationErrorsException(string.Format("The configuration section '{0}' could not be read.", m_sSectionName));
            foreach (XmlElement tComponent in tSection.SelectNodes("components/component"))
            {
                Type tType = FindType(tComponent.GetAttribute("type"));
                string sService = tComponent.GetAttribute("service");
                List<Parameter> tProperties = new List<Parameter>();
                foreach (XmlElement tProperty in tComponent.SelectNodes("properties/property"))
                {
                    string sName = tProperty.GetAttribute("name");
                    var tInfo = tType.GetProperty(sName);
                    if (tInfo == null)
                        throw new ConfigurationErrorsException(string.Format("The type '{0}' has no property '{1}'.", tType, sName));
                    object tValue = TypeDescriptor.GetConverter(tInfo.PropertyType).ConvertFromInvariantString(tProperty.GetAttribute("value"));
                    tProperties.Add(new NamedPropertyParameter(sName, tValue));
                }
                var tRegistration = builder.RegisterType(tType).WithProperties(tProperties);
                if (string.IsNullOrEmpty(sService))
                    tRegistration.AsSelf();
                else
                    tRegistration.As(FindType(sService));
            }
        }

        private static Type FindType(string sName)
        {
            Type tType = Type.GetType(sName);
            if (tType == null)
                throw new ConfigurationErrorsException(string.Format("The type '{0}' could not be found.", sName));
            return tType;
        }
    }
}

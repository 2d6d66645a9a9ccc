// Stand-in for IIS's Microsoft.Web.Administration configuration API (IIS is a host that is not
// here). It works on the applicationHost.config XML file in the application's base directory
// (AppDomain.CurrentDomain.BaseDirectory + "applicationHost.config"); CommitChanges writes it back.
// A section path such as "system.webServer/asp" is the element path under <configuration>; with a
// location it is looked up under <location path="...">. Only the members the library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        private readonly string m_sPath = AppDomain.CurrentDomain.BaseDirectory + "applicationHost.config";
        private readonly XDocument m_doc;

        public ServerManager()
        {
            m_doc = XDocument.Load(m_sPath);
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(m_doc.Root);
        }

        public void CommitChanges()
        {
            m_doc.Save(m_sPath);
        }

        /// <summary>
        /// Dispose does nothing in this stub; the real ServerManager releases the configuration
        /// objects it holds when it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Configuration
    {
        private readonly XElement m_root;

        internal Configuration(XElement root)
        {
            m_root = root;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(Find(m_root, sectionPath));
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement tLocation = m_root.Elements("location").FirstOrDefault(x => (string)x.Attribute("path") == locationPath);
            if (tLocation == null)
            {
                tLocation = new XElement("location", new XAttribute("path", locationPath));
                m_root.Add(tLocation);
            }
            return new ConfigurationSection(Find(tLocation, sectionPath));
        }

        /// <summary>Finds the element on the path, adding the missing ones.</summary>
        private static XElement Find(XElement parent, string path)
        {
            foreach (string sName in path.Split('/'))
            {
                XElement tChild = parent.Element(sName);
                if (tChild == null)
                {
                    tChild = new XElement(sName);
                    parent.Add(tChild);
                }
                parent = tChild;
            }
            return parent;
        }
    }

    public class ConfigurationAttribute
    {
        public object Value { get; internal set; }
    }

    public class ConfigurationElement
    {
        internal readonly XElement m_element;

        internal ConfigurationElement(XElement element)
        {
            m_element = element;
        }

        /// <summary>The attribute's text, null when the file doesn't set it.</summary>
        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            // Value here is always the attribute's raw text from the file, or null when the
            // attribute is absent; the real class returns a value typed by the IIS schema, with
            // the schema default when the attribute is unset.
            return new ConfigurationAttribute { Value = (string)m_element.Attribute(attributeName) };
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            m_element.SetAttributeValue(attributeName, value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value));
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }

        /// <summary>The section's &lt;add&gt; entries.</summary>
        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(m_element);
        }
    }

    public class ConfigurationElementCollection : IEnumerable<ConfigurationElement>
    {
        private readonly XElement m_element;

        internal ConfigurationElementCollection(XElement element)
        {
            m_element = element;
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            return m_element.Elements("add").Select(x => new ConfigurationElement(x)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public bool Enable32BitAppOnWin64
        {
            get { return Convert.ToBoolean(GetAttribute("enable32BitAppOnWin64").Value ?? "false"); }
            set { SetAttributeValue("enable32BitAppOnWin64", value); }
        }
    }

    public class ApplicationPoolCollection
    {
        private readonly ConfigurationSection m_section;

        internal ApplicationPoolCollection(ConfigurationSection section)
        {
            m_section = section;
        }

        /// <summary>The pool of that name, null when there is none.</summary>
        public ApplicationPool this[string name]
        {
            get
            {
                XElement tPool = m_section.m_element.Elements("add").FirstOrDefault(x => (string)x.Attribute("name") == name);
                return tPool == null ? null : new ApplicationPool(tPool);
            }
        }
    }
}

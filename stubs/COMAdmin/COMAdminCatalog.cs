// Stand-in for the COM+ admin catalog interop (COMAdmin), a host that is not here. The catalog is
// kept in the registry under HKLM\SOFTWARE\Microsoft\COM3\Applications: one subkey per COM+
// application (the subkey name is its Name), one value per property. A DWORD value reads as an
// int, a string "True"/"False" as a bool; set_Value writes an int or enum as DWORD, a bool as such
// a string. Connect(server) opens that machine's registry. Only the members the library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace COMAdmin
{
    public enum COMAdminAccessChecksLevelOptions
    {
        COMAdminAccessChecksApplicationLevel = 0
    }

    public enum COMAdminAuthenticationLevelOptions
    {
        COMAdminAuthenticationConnect = 2
    }

    public enum COMAdminImpersonationLevelOptions
    {
        COMAdminImpersonationIdentify = 2
    }

    public interface ICatalogObject
    {
        object Name { get; }
        object get_Value(string bstrPropName);
        void set_Value(string bstrPropName, object val);
    }

    public class COMAdminCatalogClass
    {
        private string m_sServer;

        /// <summary>
        /// This stub only stores the server name and returns nothing, and no connection is made
        /// until a collection is populated. The COM+ catalog's Connect connects at once and returns
        /// the root collection.
        /// </summary>
        public void Connect(string serverName)
        {
            m_sServer = serverName;
        }

        public object GetCollection(string bstrCollName)
        {
            return new COMAdminCatalogCollection(m_sServer, "SOFTWARE\\Microsoft\\COM3\\" + bstrCollName);
        }
    }

    public class COMAdminCatalogCollection : IEnumerable
    {
        private readonly string m_sServer;
        private readonly string m_sKey;
        private readonly List<CatalogObject> m_lItems = new List<CatalogObject>();

        internal COMAdminCatalogCollection(string server, string key)
        {
            m_sServer = server;
            m_sKey = key;
        }

        private RegistryKey OpenRoot()
        {
            return string.IsNullOrEmpty(m_sServer) ? Registry.LocalMachine : RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, m_sServer);
        }

        /// <summary>Reads the collection's objects from the store.</summary>
        public void Populate()
        {
            m_lItems.Clear();
            using (RegistryKey tKey = OpenRoot().OpenSubKey(m_sKey))
            {
                if (tKey == null)
                    return;
                foreach (string sName in tKey.GetSubKeyNames())
                {
                    CatalogObject tItem = new CatalogObject(sName);
                    using (RegistryKey tApp = tKey.OpenSubKey(sName))
                    {
                        foreach (string sProp in tApp.GetValueNames())
                        {
                            object tValue = tApp.GetValue(sProp);
                            bool bValue;
                            tItem.Values[sProp] = tValue is string && bool.TryParse((string)tValue, out bValue) ? bValue : tValue;
                        }
                    }
                    m_lItems.Add(tItem);
                }
            }
        }

        /// <summary>Writes every changed property back to the store.</summary>
        public int SaveChanges()
        {
            int iCount = 0;
            using (RegistryKey tKey = OpenRoot().CreateSubKey(m_sKey))
            {
                foreach (CatalogObject tItem in m_lItems)
                {
                    using (RegistryKey tApp = tKey.CreateSubKey((string)tItem.Name))
                    {
                        foreach (string sProp in tItem.Changed)
                        {
                            object tValue = tItem.Values[sProp];
                            if (tValue is bool)
                                tApp.SetValue(sProp, tValue.ToString(), RegistryValueKind.String);
                            else if (tValue is int)
                                tApp.SetValue(sProp, tValue, RegistryValueKind.DWord);
                            else
                                tApp.SetValue(sProp, Convert.ToString(tValue));
                            iCount++;
                        }
                    }
                    tItem.Changed.Clear();
                }
            }
            return iCount;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lItems.GetEnumerator();
        }

        private class CatalogObject : ICatalogObject
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly HashSet<string> Changed = new HashSet<string>();
            private readonly string m_sName;

            public CatalogObject(string name)
            {
                m_sName = name;
            }

            public object Name
            {
                get { return m_sName; }
            }

            public object get_Value(string bstrPropName)
            {
                object tValue;
                return Values.TryGetValue(bstrPropName, out tValue) ? tValue : null;
            }

            public void set_Value(string bstrPropName, object val)
            {
                Values[bstrPropName] = val is Enum ? Convert.ToInt32(val) : val;
                Changed.Add(bstrPropName);
            }
        }
    }
}

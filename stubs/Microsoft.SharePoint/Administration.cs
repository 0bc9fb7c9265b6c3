// Part of the SharePoint stand-in: web applications and the changes that SharePoint makes to
// their web.config files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.Configuration;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode = 0,
            EnsureAttribute = 1,
            EnsureSection = 2,
        }

        public string Path { get; set; }
        public string Name { get; set; }
        public string Owner { get; set; }
        public string Value { get; set; }
        public SPWebConfigModificationType Type { get; set; }
    }

    public class SPWebApplication
    {
        public string Name { get; private set; }
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }
        public SPWebService WebService { get; private set; }
        public SPWebApplication(string name)
        {
            Name = name;
            WebConfigModifications = new Collection<SPWebConfigModification>();
            WebService = new SPWebService(this);
        }

        /// <summary>
        /// Saves the web application to the configuration database, which the stand-in does not
        /// have: it lives in memory only.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPWebService
    {
        private readonly SPWebApplication webApplication;
        private readonly List<SPWebConfigModification> applied = new List<SPWebConfigModification>();

        public SPWebService(SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        /// <summary>
        /// Writes the web application's modifications into the web.config file that
        /// WebConfigurationManager opens for it: nodes that an earlier apply added and the
        /// collection no longer holds are removed, then each child node is ensured from Path,
        /// Name and Value.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            string fileName = WebConfigurationManager.OpenWebConfiguration("/", webApplication.Name).FilePath;
            // Without a web.config of the application the machine's configuration comes back. Outside
            // a web server Mono reads the .config file of the entry assembly (of System.Web when the
            // process has none) in the base directory, so that file is created instead.
            if (fileName == RuntimeEnvironment.SystemConfigurationFile)
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName((Assembly.GetEntryAssembly() ?? typeof(WebConfigurationManager).Assembly).Location) + ".config");
            XmlDocument doc = new XmlDocument();
            if (File.Exists(fileName))
                doc.Load(fileName);
            else
                doc.AppendChild(doc.CreateElement("configuration"));
            foreach (SPWebConfigModification old in applied.Where(m => !webApplication.WebConfigModifications.Contains(m)))
            {
                XmlNode node = doc.SelectSingleNode(old.Path + "/" + old.Name);
                if (node != null)
                    node.ParentNode.RemoveChild(node);
            }
            foreach (SPWebConfigModification modification in webApplication.WebConfigModifications)
            {
                if (modification.Type != SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode)
                    throw new NotSupportedException("The stand-in applies child nodes only.");
                XmlNode parent = doc;
                foreach (string name in modification.Path.Split('/'))
                    parent = parent.SelectSingleNode(name) ?? parent.AppendChild(doc.CreateElement(name));
                if (parent.SelectSingleNode(modification.Name) == null)
                {
                    XmlDocumentFragment fragment = doc.CreateDocumentFragment();
                    fragment.InnerXml = modification.Value;
                    parent.AppendChild(fragment);
                }
            }
            applied.Clear();
            applied.AddRange(webApplication.WebConfigModifications);
            doc.Save(fileName);
            // ASP.NET reloads a web.config that changes on disk; Mono's configuration cache is told
            // the same, so the next OpenWebConfiguration reads the file again.
            FieldInfo cache = typeof(WebConfigurationManager).GetField("configurations", BindingFlags.NonPublic | BindingFlags.Static);
            if (cache != null)
                ((Hashtable)cache.GetValue(null)).Clear();
        }
    }
}

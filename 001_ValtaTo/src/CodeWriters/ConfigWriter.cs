/*
 * Adds entries to XML configuration files and writes .svc markup files for generated projects.
 * InsertDataLayerConfig makes sure an appSettings entry exists for one data source.
 * WriteWcfServiceConfig finds or creates Web.config in the WCF project folder, then merges the
 * system.serviceModel services, bindings and behaviors into it, either for one shared service or
 * for each selected business object of each data source. Merging only adds: nodes are looked up by
 * a name-like attribute and created only when missing, and a file is saved only if something was
 * added. The lookup keys, the created nodes and the .svc markup all build names the same way from
 * the WCF project namespace, so they refer to the same services.
 */
namespace ValtaTo.CodeWriters
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using ValtaTo.Common;
    using ValtaTo.DataSources.Common;
    using ValtaTo.Interfaces;

    /// <summary>
    /// Holds no state; every method reads the WCF settings again from the IGeneralSettings it is
    /// given, casting LinkedProject(LinkedProjectType.Wcf) to LinkedProjectSettingsWcf.
    /// </summary>
    public sealed class ConfigWriter :
        IWriterDataLayerConfig,
        IWriterWcfServiceConfig,
        IWriterWcfServiceMarkup,
        IWriterWpfSampleConfig,
        IWriterWinfSampleConfig
    {
        public ConfigWriter()
        {
        }

        /// <summary>
        /// Makes sure the config file has an appSettings "add" entry whose key is the data source
        /// ID and whose value is its connection string. A missing file is first created with an
        /// empty configuration root. Existing entries are never edited.
        /// </summary>
        public void InsertDataLayerConfig(IDataSource iDataSource, string projectConfigFile)
        {
            // Set only when a new "add" node is appended, so an unchanged file is not rewritten.
            bool changed = false;

            // Create a new file if it doesn't exist yet.
            var fileinfo = new FileInfo(projectConfigFile);
            // The skeleton written here is only a declaration and an empty configuration element.
            // Without it, the Load below would fail on a missing file.
            if (!fileinfo.Exists)
            {
                using (StreamEscapedWriter writer = new StreamEscapedWriter(projectConfigFile, false))
                {
                    using (StreamEscapedXmlWriter xmlWriter =
                        new StreamEscapedXmlWriter(writer))
                    {
                        xmlWriter.Formatting = System.Xml.Formatting.Indented;

                        // write xml declaration
                        xmlWriter.WriteStartDocument();

                        // write root element
                        xmlWriter.WriteStartElement("configuration");
                        xmlWriter.WriteEndElement();

                        // write end document
                        xmlWriter.WriteEndDocument();
                        xmlWriter.Close();
                    }
                }
            }

            // Load App.Config file.
            var doc = new System.Xml.XmlDocument();
            // Load throws if the file is not well-formed XML, and nothing is written in that case.
            doc.Load(projectConfigFile);

            System.Xml.XmlNode xmlRootNode = doc.DocumentElement;
            // Any other root name, for example a file whose root is "settings", is rejected before
            // any change is made.
            if (xmlRootNode.Name != "configuration")
            {
                throw new Exception("Invalid configuration file: " + projectConfigFile + ". Root 'configuration' node is expected.");
            }

            // Add appSettings node if it doesn't exist.
            System.Xml.XmlNode xmlAppSettingsNode = xmlRootNode.SelectSingleNode("appSettings");
            // A newly created appSettings node has no children, so an "add" node is always
            // appended after it and the file is always saved in that case.
            if (xmlAppSettingsNode == null)
            {
                xmlAppSettingsNode = doc.CreateNode(XmlNodeType.Element, "appSettings", null);
                xmlRootNode.AppendChild(xmlAppSettingsNode);
            }

            // Check whether add/replace node already exists.
            System.Xml.XmlNode xmlAppSettingAddReplaceNode = null;

            // SelectNodes("add") looks only at direct children of appSettings, so "add" nodes
            // nested deeper are not seen.
            System.Xml.XmlNodeList addNodes = xmlAppSettingsNode.SelectNodes("add");
            if (addNodes != null)
            {
                foreach (System.Xml.XmlNode addNode in addNodes)
                {
                    // Nodes without a key attribute are skipped. The loop does not break, so with
                    // duplicate keys the last match is kept, but only whether any match exists
                    // matters below.
                    if (((addNode.Attributes != null) && (addNode.Attributes["key"] != null))
                        && (addNode.Attributes["key"].Value == iDataSource.DataSourceID))
                    {
                        xmlAppSettingAddReplaceNode = addNode;
                    }
                }
            }

            // When the key is already present, its value is left as it is even if the connection
            // string has changed. For example, a data source ID "Sales" already in the file keeps
            // its old value.
            if (xmlAppSettingAddReplaceNode == null)
            {
                xmlAppSettingAddReplaceNode = doc.CreateNode(XmlNodeType.Element, "add", null);

                System.Xml.XmlAttribute keyattr = doc.CreateAttribute("key");
                keyattr.Value = iDataSource.DataSourceID;
                xmlAppSettingAddReplaceNode.Attributes.Append(keyattr);

                System.Xml.XmlAttribute valueattr = doc.CreateAttribute("value");
                valueattr.Value = iDataSource.ConnectionString;
                xmlAppSettingAddReplaceNode.Attributes.Append(valueattr);

                xmlAppSettingsNode.AppendChild(xmlAppSettingAddReplaceNode);
                // Key and value are both set from the data source when the node is created. The
                // node is appended after any existing "add" entries.
                changed = true;
            }

            // Save Config file.
            if (changed)
            {
                // The save goes through StreamEscapedXmlWriter rather than doc.Save, unlike the
                // WCF config path further down.
                StreamEscapedXmlWriter.WriteXmlDocument(doc, projectConfigFile);
            }
        }

        /// <summary>
        /// Loads an existing config file and merges the WCF service model into it, once per data
        /// source. The file must already exist and have a configuration root. A follow-up task is
        /// always added to arrThingsToDo. reportResultLineDelegate is not used here.
        /// </summary>
        public void WriteWcfServiceConfig(IGeneralSettings generalSettings, string configFileName, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            // In single-service mode the data source is not passed on, so every loop pass makes
            // the same call.
            var wcffilters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // Load existing Config file.
            var doc = new System.Xml.XmlDocument();
            doc.Load(configFileName);

            bool changed = false;
            // With an empty dataSources list nothing is merged and the file is not saved, but the
            // task message is still added.
            foreach (IDataSource iDataSource in dataSources)
            {
                if (wcffilters.WcfSingleService)
                {
                    // The compound |= on bool does not short-circuit, so every data source is
                    // processed. A true from any pass survives later passes that return false. In
                    // single-service mode only the first pass can add nodes; later passes find
                    // them and return false.
                    changed |= Write_WcfSingleServiceConfig(generalSettings, doc);
                }
                else
                {
                    changed |= Write_WcfMultiServiceConfig(generalSettings, iDataSource, doc);
                }
            }

            // doc.Save writes to the same path that was loaded, replacing the file's content with
            // the merged document.
            if (changed)
            {
                // Save data into the WCF Config file.
                doc.Save(configFileName);
            }

            // The message names the path from CreateConfigFilename, not the configFileName
            // argument. When a caller passes a different path, the message points at the default
            // Web.config location.
            arrThingsToDo.Add(new ThingsToDoMessage(
                true,
                false,
                false,
                "Copy the contents of the <system.serviceModel> config section from " + CreateConfigFilename(generalSettings) + " to the web.config file in the WCF project"));
        }

        /// <summary>
        /// This overload creates Web.config in the WCF project folder with an empty configuration
        /// root when it is missing, then fills it; an existing file keeps its content.
        /// </summary>
        public void WriteWcfServiceConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            // Reports progress in two parts: this line before the work and "complete." after it.
            // If the work throws, the second part is never reported.
            reportResultLineDelegate("Writing WCF service config file...");

            // Create the filename for the Config file.
            string configFileName = CreateConfigFilename(generalSettings);

            // Create a new, empty, Config file when there is none.
            if (!File.Exists(configFileName))
            using (XmlTextWriter trackingWriter = new XmlTextWriter(configFileName, Encoding.UTF8))
            {
                // This block runs only for a missing file, because the using statement is the
                // whole body of the if above. It writes a UTF-8 declaration and an empty
                // configuration root so the load in the other overload succeeds. An existing file
                // is left as it is.
                trackingWriter.Formatting = System.Xml.Formatting.Indented;

                trackingWriter.WriteStartDocument();
                trackingWriter.WriteStartElement("configuration");
                trackingWriter.WriteEndElement();
                trackingWriter.WriteEndDocument();
                trackingWriter.Close();
            }

            // Now write  data into the Config file.
            WriteWcfServiceConfig(generalSettings, configFileName, dataSources, reportResultLineDelegate, ref arrThingsToDo);

            // The second half of the progress line begun above.
            reportResultLineDelegate("complete.\r\n");
        }

        /// <summary>
        /// Merges the service model for each selected business object of one data source and
        /// returns true if any node was added. Each class X gets a service and a behavior named
        /// after "XSvc". All classes share one binding named TheServiceBindingConfiguration.
        /// </summary>
        private static bool Write_WcfMultiServiceConfig(IGeneralSettings generalSettings, IDataSource iDataSource, XmlDocument doc)
        {
            bool changed = false;
            // The namespace read here must match the one the Add_ helpers read, because the lookup
            // keys are rebuilt from it.
            LinkedProjectSettingsWcf wcffilters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            try
            {
                // Create roots node.
                var xmlRootNode = doc.DocumentElement;
                // The same root check the data-layer method does. It throws before any node is
                // added.
                if (xmlRootNode.Name != "configuration")
                {
                    throw new Exception("Invalid WCF configuration file: Root 'configuration' node is expected.");
                }

                // Add System.ServiceModel node if it doesn't exist.
                var xmlServiceModelNode = xmlRootNode.SelectSingleNode("system.serviceModel");
                // Each container is looked up among direct children only and created empty if
                // missing. Existing containers and their other content are kept.
                if (xmlServiceModelNode == null)
                {
                    xmlServiceModelNode = doc.CreateNode(XmlNodeType.Element, "system.serviceModel", null);
                    xmlRootNode.AppendChild(xmlServiceModelNode);
                    changed = true;
                }

                // Add services node if it doesn't exist.
                System.Xml.XmlNode xmlServicesNode = xmlServiceModelNode.SelectSingleNode("services");
                if (xmlServicesNode == null)
                {
                    xmlServicesNode = doc.CreateNode(XmlNodeType.Element, "services", null);
                    xmlServiceModelNode.AppendChild(xmlServicesNode);
                    changed = true;
                }

                // Add a service node for each class.
                foreach (BusinessObject iBusinessObject in iDataSource.BusinessObjectCollection)
                {
                    if (iBusinessObject.Selected)
                    {
                        // The lookup key matches what Add_WcfSingleServiceNode writes for
                        // className "XSvc". For namespace "Demo.Service" and class "Order", it
                        // looks for behaviorConfiguration "Demo.Service.OrderSvcBehavior". A
                        // service matched only by its name attribute, with a different
                        // behaviorConfiguration, would not be found, and a second one would be
                        // added.
                        System.Xml.XmlNode xmlServiceNode = FindChildNode(xmlServicesNode, "service", "behaviorConfiguration", wcffilters.ProjectNamespace + "." + iBusinessObject.ClassName + "SvcBehavior");
                        if (xmlServiceNode == null)
                        {
                            // Passing ClassName + "Svc" gives service name "Demo.Service.OrderSvc"
                            // and contract "Demo.Service.IOrderSvc" in the example above.
                            Add_WcfSingleServiceNode(generalSettings, doc, xmlServicesNode, iBusinessObject.ClassName + "Svc");
                            changed = true;
                        }
                    }
                }

                // Add bindings node if it doesn't exist.
                var xmlBindingsNode = xmlServiceModelNode.SelectSingleNode("bindings");
                if (xmlBindingsNode == null)
                {
                    xmlBindingsNode = doc.CreateNode(XmlNodeType.Element, "bindings", null);
                    xmlServiceModelNode.AppendChild(xmlBindingsNode);
                    changed = true;
                }

                // Add wsHttpBinding node if it doesn't exist.
                System.Xml.XmlNodeList wsHttpBindings = xmlBindingsNode.SelectNodes("wsHttpBinding");
                System.Xml.XmlNode xmlBindingNode = null;
                // Looks through every wsHttpBinding element, not just the first, for a child
                // binding with the shared name. Any match counts.
                foreach (System.Xml.XmlNode bindingNode in wsHttpBindings)
                {
                    if (FindChildNode(bindingNode, "binding", "name", "TheServiceBindingConfiguration") != null)
                    {
                        xmlBindingNode = FindChildNode(bindingNode, "binding", "name", "TheServiceBindingConfiguration");
                    }
                }

                // When no match is found, a whole new wsHttpBinding element with the binding
                // inside is appended, even if other wsHttpBinding elements already exist.
                if (xmlBindingNode == null)
                {
                    Add_WcfWsBindingNode(doc, xmlBindingsNode);
                    changed = true;
                }

                // Add behaviors node if it doesn't exist.
                var xmlBehaviorsNode = xmlServiceModelNode.SelectSingleNode("behaviors");
                if (xmlBehaviorsNode == null)
                {
                    xmlBehaviorsNode = doc.CreateNode(XmlNodeType.Element, "behaviors", null);
                    xmlServiceModelNode.AppendChild(xmlBehaviorsNode);
                    changed = true;
                }

                // Add serviceBehaviors node if it doesn't exist.
                System.Xml.XmlNode xmlServiceBehaviorsNode = xmlBehaviorsNode.SelectSingleNode("serviceBehaviors");
                if (xmlServiceBehaviorsNode == null)
                {
                    xmlServiceBehaviorsNode = doc.CreateNode(XmlNodeType.Element, "serviceBehaviors", null);
                    xmlBehaviorsNode.AppendChild(xmlServiceBehaviorsNode);
                    changed = true;
                }

                // Add service behavior node if it doesn't exist.
                foreach (BusinessObject iBusinessObject in iDataSource.BusinessObjectCollection)
                {
                    if (iBusinessObject.Selected)
                    {
                        // The behavior name built here is the same string the service node uses as
                        // behaviorConfiguration. Because of this, the service and its behavior are
                        // added and found as a pair.
                        if(FindChildNode(xmlServiceBehaviorsNode, "behavior", "name", wcffilters.ProjectNamespace + "." + iBusinessObject.ClassName + "SvcBehavior") == null)
                        {
                            Add_WcfSingleBehaviorNode(generalSettings, doc, xmlServiceBehaviorsNode, iBusinessObject.ClassName + "Svc");
                            changed = true;
                        }
                    }
                }
            }
            catch
            {
                // Exceptions reach the caller unchanged, and nodes added before the failure stay
                // in the in-memory document.
                throw;
            }

            // The document is not saved here; the caller saves only when a true comes back.
            return changed;
        }

        /// <summary>
        /// Merges one shared service named by WcfSingleServiceName, with its binding and behavior,
        /// and returns true if any node was added. The data sources' business objects are not used,
        /// so calling it again on the same document adds nothing.
        /// </summary>
        private static bool Write_WcfSingleServiceConfig(IGeneralSettings generalSettings, XmlDocument doc)
        {
            bool changed = false;
            var wcffilters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // Create roots node.
            var xmlRootNode = doc.DocumentElement;
            if (xmlRootNode.Name != "configuration")
            {
                throw new Exception("Invalid WCF configuration file: Root 'configuration' node is expected.");
            }

            // Add System.ServiceModel node if it doesn't exist.
            System.Xml.XmlNode xmlServiceModelNode = xmlRootNode.SelectSingleNode("system.serviceModel");
            if (xmlServiceModelNode == null)
            {
                xmlServiceModelNode = doc.CreateNode(XmlNodeType.Element, "system.serviceModel", null);
                xmlRootNode.AppendChild(xmlServiceModelNode);
                changed = true;
            }

            // Add services node if it doesn't exist.
            System.Xml.XmlNode xmlServicesNode = xmlServiceModelNode.SelectSingleNode("services");
            if (xmlServicesNode == null)
            {
                xmlServicesNode = doc.CreateNode(XmlNodeType.Element, "services", null);
                xmlServiceModelNode.AppendChild(xmlServicesNode);
                changed = true;
            }

            // Add service node if it doesn't exist.
            System.Xml.XmlNode xmlServiceNode = FindChildNode(xmlServicesNode, "service", "behaviorConfiguration", wcffilters.ProjectNamespace + "." + wcffilters.WcfSingleServiceName + "Behavior");
            // For namespace "Demo.Service" and service name "DataService", the key is
            // "Demo.Service.DataServiceBehavior". Add_WcfSingleServiceNode writes exactly that as
            // behaviorConfiguration, so the check finds the node on later runs.
            if (xmlServiceNode == null)
            {
                Add_WcfSingleServiceNode(generalSettings, doc, xmlServicesNode, wcffilters.WcfSingleServiceName);
                changed = true;
            }

            // Add bindings node if it doesn't exist.
            System.Xml.XmlNode xmlBindingsNode = xmlServiceModelNode.SelectSingleNode("bindings");
            if (xmlBindingsNode == null)
            {
                xmlBindingsNode = doc.CreateNode(XmlNodeType.Element, "bindings", null);
                xmlServiceModelNode.AppendChild(xmlBindingsNode);
                changed = true;
            }

            // Add wsHttpBinding node if it doesn't exist.
            System.Xml.XmlNodeList wsHttpBindings = xmlBindingsNode.SelectNodes("wsHttpBinding");
            System.Xml.XmlNode xmlBindingNode = null;
            foreach (System.Xml.XmlNode bindingNode in wsHttpBindings)
            {
                if (FindChildNode(bindingNode, "binding", "name", "TheServiceBindingConfiguration") != null)
                {
                    xmlBindingNode = FindChildNode(bindingNode, "binding", "name", "TheServiceBindingConfiguration");
                }
            }

            if (xmlBindingNode == null)
            {
                Add_WcfWsBindingNode(doc, xmlBindingsNode);
                changed = true;
            }

            // Add behaviors node if it doesn't exist.
            System.Xml.XmlNode xmlBehaviorsNode = xmlServiceModelNode.SelectSingleNode("behaviors");
            if (xmlBehaviorsNode == null)
            {
                xmlBehaviorsNode = doc.CreateNode(XmlNodeType.Element, "behaviors", null);
                xmlServiceModelNode.AppendChild(xmlBehaviorsNode);
                changed = true;
            }

            // Add serviceBehaviors node if it doesn't exist.
            System.Xml.XmlNode xmlServiceBehaviorsNode = xmlBehaviorsNode.SelectSingleNode("serviceBehaviors");
            if (xmlServiceBehaviorsNode == null)
            {
                xmlServiceBehaviorsNode = doc.CreateNode(XmlNodeType.Element, "serviceBehaviors", null);
                xmlBehaviorsNode.AppendChild(xmlServiceBehaviorsNode);
                changed = true;
            }

            // Add service behavior node if it doesn't exist.
            if (FindChildNode(xmlServiceBehaviorsNode, "behavior", "name", wcffilters.ProjectNamespace + "." + wcffilters.WcfSingleServiceName + "Behavior") == null)
            {
                // Gives the behavior the same name the service node's behaviorConfiguration points
                // to.
                Add_WcfSingleBehaviorNode(generalSettings, doc, xmlServiceBehaviorsNode, wcffilters.WcfSingleServiceName);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Builds one complete behavior element and appends it to serviceBehaviors only at the end.
        /// Its name is namespace + "." + className + "Behavior". It turns on metadata over HTTP GET
        /// and exception detail in faults, and raises the object graph item limit.
        /// </summary>
        private static void Add_WcfSingleBehaviorNode(IGeneralSettings generalSettings, XmlDocument doc, XmlNode xmlServiceBehaviorsNode, string className)
        {
            var wcffilters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // Create service behavior node.
            System.Xml.XmlNode xmlBehaviorNode = doc.CreateNode(XmlNodeType.Element, "behavior", null);

            // The name must equal the behaviorConfiguration written by Add_WcfSingleServiceNode
            // for the same className, or the service would not be tied to this behavior.
            AddAttribute(doc, xmlBehaviorNode, "name", wcffilters.ProjectNamespace + "." + className + "Behavior");

            // Create service metadata node.
            System.Xml.XmlNode xmlServiceMetadataNode = doc.CreateNode(XmlNodeType.Element, "serviceMetadata", null);
            xmlBehaviorNode.AppendChild(xmlServiceMetadataNode);
            AddAttribute(doc, xmlServiceMetadataNode, "httpGetEnabled", "true");

            System.Xml.XmlNode xmlServiceDebugNode = doc.CreateNode(XmlNodeType.Element, "serviceDebug", null);
            xmlBehaviorNode.AppendChild(xmlServiceDebugNode);
            AddAttribute(doc, xmlServiceDebugNode, "includeExceptionDetailInFaults", "true");

            System.Xml.XmlNode xmlServiceDataContractSerializerNode = doc.CreateNode(XmlNodeType.Element, "dataContractSerializer", null);
            xmlBehaviorNode.AppendChild(xmlServiceDataContractSerializerNode);
            // 2147483646 is one less than int.MaxValue.
            AddAttribute(doc, xmlServiceDataContractSerializerNode, "maxItemsInObjectGraph", "2147483646");

            // The behavior is added to the document tree only here, after all its children are
            // attached.
            xmlServiceBehaviorsNode.AppendChild(xmlBehaviorNode);
        }

        /// <summary>
        /// Always appends a new wsHttpBinding element holding one binding named
        /// TheServiceBindingConfiguration. The callers check first that no binding with that name
        /// exists. Message-level security uses Windows credentials for both transport and message.
        /// </summary>
        private static void Add_WcfWsBindingNode(XmlDocument doc, XmlNode xmlBindingsNode)
        {
            // Create wsHttpBinding node.
            System.Xml.XmlNode xmlWsHttpBindingNode = doc.CreateNode(XmlNodeType.Element, "wsHttpBinding", null);

            // Create binding node.
            System.Xml.XmlNode xmlBindingNode = doc.CreateNode(XmlNodeType.Element, "binding", null);
            xmlWsHttpBindingNode.AppendChild(xmlBindingNode);
            // This name is the shared key: the callers search for it, and every endpoint from
            // Add_WcfSingleServiceNode refers to it through bindingConfiguration.
            AddAttribute(doc, xmlBindingNode, "name", "TheServiceBindingConfiguration");

            // Create security node.
            System.Xml.XmlNode xmlSecurityNode = doc.CreateNode(XmlNodeType.Element, "security", null);
            xmlBindingNode.AppendChild(xmlSecurityNode);
            AddAttribute(doc, xmlSecurityNode, "mode", "Message");

            // Create transport node.
            System.Xml.XmlNode xmlTransportNode = doc.CreateNode(XmlNodeType.Element, "transport", null);
            xmlSecurityNode.AppendChild(xmlTransportNode);
            AddAttribute(doc, xmlTransportNode, "clientCredentialType", "Windows");
            AddAttribute(doc, xmlTransportNode, "proxyCredentialType", "None");
            // An attribute with an empty string value is written, not omitted.
            AddAttribute(doc, xmlTransportNode, "realm", "");

            // Create message node.
            System.Xml.XmlNode xmlMessageNode = doc.CreateNode(XmlNodeType.Element, "message", null);
            xmlSecurityNode.AppendChild(xmlMessageNode);
            AddAttribute(doc, xmlMessageNode, "clientCredentialType", "Windows");
            AddAttribute(doc, xmlMessageNode, "negotiateServiceCredential", "true");
            AddAttribute(doc, xmlMessageNode, "algorithmSuite", "Default");
            AddAttribute(doc, xmlMessageNode, "establishSecurityContext", "true");
            // The finished wsHttpBinding element is attached under bindings only after its full
            // subtree is built.
            xmlBindingsNode.AppendChild(xmlWsHttpBindingNode);
        }

        /// <summary>
        /// Builds one service element for className and appends it to services. With namespace N,
        /// it gets behaviorConfiguration "N.&lt;className&gt;Behavior", name "N.&lt;className&gt;"
        /// and contract "N.I&lt;className&gt;". It has a wsHttpBinding endpoint on the shared
        /// binding and a metadata exchange endpoint at "mex".
        /// </summary>
        private static void Add_WcfSingleServiceNode(IGeneralSettings generalSettings, XmlDocument doc, XmlNode xmlServicesNode, string className)
        {
            var wcffilters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            // Create service node.
            System.Xml.XmlNode xmlServiceNode = doc.CreateNode(XmlNodeType.Element, "service", null);
            // Both callers search for services by this attribute, so its format has to stay in
            // step with their lookup keys.
            AddAttribute(doc, xmlServiceNode, "behaviorConfiguration", wcffilters.ProjectNamespace + "." + className + "Behavior");
            AddAttribute(doc, xmlServiceNode, "name", wcffilters.ProjectNamespace + "." + className);

            // Create first endpoint node.
            System.Xml.XmlNode xmlEndpointNode1 = doc.CreateNode(XmlNodeType.Element, "endpoint", null);
            xmlServiceNode.AppendChild(xmlEndpointNode1);

            AddAttribute(doc, xmlEndpointNode1, "address", "");
            AddAttribute(doc, xmlEndpointNode1, "binding", "wsHttpBinding");
            // The interface name is built by putting "I" in front of className. For example,
            // "OrderSvc" gives "Demo.Service.IOrderSvc".
            AddAttribute(doc, xmlEndpointNode1, "contract", wcffilters.ProjectNamespace + ".I" + className);
            AddAttribute(doc, xmlEndpointNode1, "bindingConfiguration", "TheServiceBindingConfiguration");

            // Create identity node.
            System.Xml.XmlNode xmlIdentityNode = doc.CreateNode(XmlNodeType.Element, "identity", null);
            xmlEndpointNode1.AppendChild(xmlIdentityNode);

            System.Xml.XmlNode xmlDnsNode = doc.CreateNode(XmlNodeType.Element, "dns", null);
            xmlIdentityNode.AppendChild(xmlDnsNode);
            // The identity sets a DNS value of "localhost" for the endpoint.
            AddAttribute(doc, xmlDnsNode, "value", "localhost");

            // create second endpoint node.
            System.Xml.XmlNode xmlEndpointNodeWsdl = doc.CreateNode(XmlNodeType.Element, "endpoint", null);
            xmlServiceNode.AppendChild(xmlEndpointNodeWsdl);
            // This second endpoint uses the relative address "mex" with mexHttpBinding and the
            // IMetadataExchange contract.
            AddAttribute(doc, xmlEndpointNodeWsdl, "address", "mex");
            AddAttribute(doc, xmlEndpointNodeWsdl, "binding", "mexHttpBinding");
            AddAttribute(doc, xmlEndpointNodeWsdl, "contract", "IMetadataExchange");

            // The service is attached to services last, after both endpoints are complete.
            xmlServicesNode.AppendChild(xmlServiceNode);
        }

        /// <summary>
        /// Returns the first direct child named matchElementName whose checkAttribute equals
        /// checkAttributeValue, or null if there is none. Element names and values are compared
        /// exactly and case-sensitively.
        /// </summary>
        private static XmlNode FindChildNode(XmlNode xmlParent, string matchElementName, string checkAttribute, string checkAttributeValue)
        {
            // Only direct children are searched; deeper matches are not found.
            foreach (System.Xml.XmlNode xmlNode in xmlParent.ChildNodes)
            {
                // Non-element children such as text or comments have null Attributes and are
                // skipped by the first test.
                if ((xmlNode.Attributes != null) &&
                    (xmlNode.Name == matchElementName) &&
                    (xmlNode.Attributes[checkAttribute] != null) &&
                    (xmlNode.Attributes[checkAttribute].Value == checkAttributeValue))
                {
                    return xmlNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the attribute through doc so it belongs to the same document as xmlNode, and
        /// appends it to xmlNode's attribute collection.
        /// </summary>
        private static void AddAttribute(XmlDocument doc, XmlNode xmlNode, string attributeName, string attributeValue)
        {
            System.Xml.XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            xmlNode.Attributes.Append(attribute);
        }

        /// <summary>
        /// Write the markup for .SVC files
        /// </summary>
        public void WriteWcfServiceMarkup(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate)
        {
            // Create the .svc markup file.
            var wcffilters = (LinkedProjectSettingsWcf) generalSettings.LinkedProject(LinkedProjectType.Wcf);
            // Markup files go into a "Services" subfolder of the local WCF project folder, which
            // is created if it does not exist. The folder path is joined with backslashes.
            var dir = new DirectoryInfo(wcffilters.ProjectFolderLocal + "\\Services\\");
            if (!dir.Exists)
            {
                dir.Create();
            }

            // The mode choice matches the config writer's, so each .svc file names a service that
            // the config has a node for.
            if (wcffilters.WcfSingleService)
            {
                reportResultLineDelegate(string.Format("Writing {0} WCF Markup File...", wcffilters.WcfSingleServiceName));

                using(var writer = new StreamEscapedWriter( wcffilters.ProjectFolderLocal + "\\Services\\" + wcffilters.WcfSingleServiceName + ".svc", false))
                {
                    // For namespace "Demo.Service" and service name "DataService", this writes
                    // Service="Demo.Service.DataService" with CodeBehind="DataService.svc.cs",
                    // which is the same name the single-service config uses.
                    writer.WriteLine("<%@ ServiceHost Language=\"C#\" Debug=\"true\" Service=\"" + wcffilters.ProjectNamespace + "." + wcffilters.WcfSingleServiceName + "\" CodeBehind=\"" + wcffilters.WcfSingleServiceName + ".svc.cs\" %>");
                    writer.Close();
                }
                reportResultLineDelegate("complete.\r\n");
            }
            else
            {
                // One file is written for every selected business object of every data source.
                // Unselected objects are skipped and get no progress line.
                foreach (IDataSource iDataSource in dataSources)
                {
                    foreach (BusinessObject iBusinessObject in iDataSource.BusinessObjectCollection)
                    {
                        if (iBusinessObject.Selected)
                        {
                            reportResultLineDelegate(string.Format("Writing {0} WCF Markup file...", iBusinessObject.ClassName));

                            using (var writer = new StreamEscapedWriter(wcffilters.ProjectFolderLocal + "\\Services\\" + iBusinessObject.ClassName + "Svc.svc", false))
                            {
                                // For class "Order" this writes Services\OrderSvc.svc with
                                // Service="Demo.Service.OrderSvc" and
                                // CodeBehind="OrderSvc.svc.cs", matching the per-class service
                                // name in the config.
                                writer.WriteLine("<%@ ServiceHost Language=\"C#\" Debug=\"true\" Service=\"" + wcffilters.ProjectNamespace + "." + iBusinessObject.ClassName + "Svc" + "\" CodeBehind=\"" + iBusinessObject.ClassName + "Svc.svc.cs\" %>");
                                writer.Close();
                            }
                            reportResultLineDelegate("complete.\r\n");
                        }
                    }
                }
            }
        }

        public void WriteWpfSampleConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo)
        {
        }

        public void WriteWinfSampleConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo)
        {
        }

        /// <summary>
        /// Builds the WCF Web.config path from ProjectFolderLocal. A folder "C:\Proj" gives
        /// "C:\Proj\Web.config". An empty or null folder gives just "Web.config", which is then
        /// relative to the current directory.
        /// </summary>
        private string CreateConfigFilename(IGeneralSettings generalSettings)
        {
            string configFileName = "";
            var filters = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            if (!string.IsNullOrEmpty(filters.ProjectFolderLocal))
            {
                configFileName = filters.ProjectFolderLocal;
            }

            // A backslash is added only when a folder was found. The separator is added without
            // checking whether the folder already ends with one.
            if (!string.IsNullOrEmpty(configFileName))
            {
                configFileName += "\\";
            }

            // The file name is always Web.config, whatever is in the project folder.
            configFileName += "Web.config";

            return configFileName;
        }
    }
}

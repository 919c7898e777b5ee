/*
 * Reads InExclusionConfig.xml into m_InExclusionConfigList, a list of include/exclude rules
 * grouped by device type, kept on one shared instance from GetInstance. LoadConfig walks each
 * device-type element and its BasicTestItem and DeviceCheck children. It hands every Include or
 * Exclude section to an AddInExProperty overload, which turns each child into one OR alternative.
 * RecursiveAddInExProperty follows Include or Exclude elements nested under a property or an AND
 * group, to any depth. A load that succeeds and leaves entries in the list is not repeated. The
 * rules are read only through the public list, after LoadConfig has run.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.IO;

namespace DiagnosticPlugin
{
    public class ExternalConfigParser
    {
        /// <summary>
        /// Holds one entry per device-type element. A non-empty list is how LoadConfig tells that
        /// it has already loaded.
        /// </summary>
        public List<ADCommonType.InExclusionConfig> m_InExclusionConfigList = new List<ADCommonType.InExclusionConfig>();
        /// <summary>
        /// This flag is static, so once the file is found missing, later calls on any instance skip
        /// loading until the process restarts.
        /// </summary>
        private static bool isConfigExist = true;
        /// <summary>
        /// Set once under LockObject in GetInstance and never reset, so every caller of GetInstance
        /// shares this instance and its loaded list.
        /// </summary>
        private static ExternalConfigParser _pExternalConfigParser;
        private static object LockObject = new object();

        /// <summary>
        /// The lock is taken on every call, so two threads calling at the same moment still get the
        /// same instance.
        /// </summary>
        public static ExternalConfigParser GetInstance()
        {
            lock (LockObject)
            {
                if (ExternalConfigParser._pExternalConfigParser == null)
                    ExternalConfigParser._pExternalConfigParser = new ExternalConfigParser();
            }
            return ExternalConfigParser._pExternalConfigParser;
        }

        /// <summary>
        /// The list is not locked here, so two threads calling this on the same instance at once
        /// could both parse the file and append device types twice.
        /// </summary>
        public void LoadConfig()
        {
            //double check for isConfigExist can improved initial performance 
            if ((m_InExclusionConfigList != null && m_InExclusionConfigList.Count > 0) || isConfigExist == false)
            {
                LogDebug.Log.w("[ExternalConfigParser] already Load Config");
                return;
            }

            // The path is relative, so the file is looked up in the current working directory.
            if (!File.Exists("InExclusionConfig.xml"))
            {
                LogDebug.Log.w("[ExternalConfigParser] LoadConfig(): InExclusionConfig NOT Exists");
                isConfigExist = false;
                return;
            }

            try
            {
                XmlDocument configDocument = new XmlDocument();
                LogDebug.Log.w("[ExternalConfigParser] Load Config");
                // Comments are left out, so every child node walked below is an element.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                using (XmlReader reader = XmlReader.Create(@"InExclusionConfig.xml", settings))
                {
                    configDocument.Load(reader);
                }
                // If the root element has another name, this is null and the loop below throws.
                // The catch then leaves the list empty.
                XmlNode configElement = configDocument.SelectSingleNode("InExclusionConfig");

                //for each deviceType node 
                foreach (XmlElement deviceTypeElement in configElement.ChildNodes)
                {
                    // GetAttribute returns an empty string when the attribute is absent, so a
                    // device type with no type attribute is still added, keyed by "".
                    ADCommonType.InExclusionConfig pInExclusionConfig = new ADCommonType.InExclusionConfig();
                    pInExclusionConfig.m_DeviceType = deviceTypeElement.GetAttribute("type");

                    //for each basicTestItem / DeviceCheck item node 
                    foreach (XmlElement itemElement in deviceTypeElement.ChildNodes)
                    {
                        // Names are compared case-sensitively. Children that are neither
                        // BasicTestItem nor DeviceCheck are skipped without a log entry.
                        if (itemElement.Name.Equals("BasicTestItem"))
                        {
                            ADCommonType.BasicTestItem pBasicTestItem = new ADCommonType.BasicTestItem();
                            pBasicTestItem.m_TestItemName = itemElement.GetAttribute("name");

                            //for each Include or Exclude child element
                            foreach (XmlElement ContentElement in itemElement.ChildNodes)
                            {
                                if (ContentElement.Name.Equals("Include"))
                                    AddInExProperty(pBasicTestItem, ContentElement, true);
                                else if (ContentElement.Name.Equals("Exclude"))
                                    AddInExProperty(pBasicTestItem, ContentElement, false);
                            }
                            // An item with no Include or Exclude conditions is dropped.
                            if (pBasicTestItem.m_InExclusion.m_ORInExclusionList.Count > 0)
                                pInExclusionConfig.m_BasicTestItemList.Add(pBasicTestItem);
                        }
                        else if (itemElement.Name.Equals("DeviceCheck"))
                        {                            
                            // A missing failMessage attribute gives an empty message rather than
                            // null.
                            ADCommonType.DeviceCheck pDevCheck = new ADCommonType.DeviceCheck();
                            pDevCheck.m_CheckName = itemElement.GetAttribute("name");
                            pDevCheck.m_FailMessage = itemElement.GetAttribute("failMessage");

                            foreach (XmlElement ContentElement in itemElement.ChildNodes)
                            {
                                // The sections inside a DeviceCheck may come in any order and may
                                // repeat. Repeated TestContent or TestItem sections add to the
                                // same lists.
                                if (ContentElement.Name.Equals("TestContent"))
                                {
                                    //each Inventory 
                                    foreach (XmlElement inventoryElement in ContentElement.ChildNodes)
                                    {
                                        // Each child of TestContent gives one key/value pair,
                                        // whatever the child element is named.
                                        ADCommonType.Inventory pInventory = new ADCommonType.Inventory();
                                        pInventory.m_Key = inventoryElement.GetAttribute("key");
                                        pInventory.m_Value = inventoryElement.GetAttribute("value");
                                        pDevCheck.m_InventoryList.Add(pInventory);
                                    }                                                                        
                                }

                                else if (ContentElement.Name.Equals("TestItem"))
                                {
                                    //each Checking
                                    foreach (XmlElement checkingElement in ContentElement.ChildNodes)
                                    {                                        
                                        // Only the key attribute of each TestItem child is kept,
                                        // so an empty key is added when it is missing.
                                        pDevCheck.m_TestItem.Add(checkingElement.GetAttribute("key"));
                                    }
                                }

                                else if (ContentElement.Name.Equals("Include"))
                                    AddInExProperty(pDevCheck, ContentElement, true);
                                else if (ContentElement.Name.Equals("Exclude"))
                                    AddInExProperty(pDevCheck, ContentElement, false);                                
                            }
                            // A DeviceCheck with no Include or Exclude conditions is dropped, even
                            // if it has inventory and test items.
                            if (pDevCheck.m_InExclusion.m_ORInExclusionList.Count > 0)
                                pInExclusionConfig.m_DeviceCheckList.Add(pDevCheck);                            
                            
                        }

                    }
                    // Device types are added even when their lists are empty.
                    m_InExclusionConfigList.Add(pInExclusionConfig);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[ExternalConfigParser] LoadConfig()", ex);
                // No rules are kept from a file that fails part-way, and the next call reads it again.
                m_InExclusionConfigList.Clear();
            }
        }

        /// <summary>
        /// Conditions from every Include or Exclude section of the item are added to the same
        /// m_ORInExclusionList.
        /// </summary>
        private void AddInExProperty(ADCommonType.BasicTestItem m_BasicTestItem, XmlElement ContentElement, bool IsInclude)
        {
            // When both Include and Exclude are present, the last one in document order decides
            // m_IsInclude, and all their conditions are merged into one OR list.
            m_BasicTestItem.m_InExclusion.m_IsInclude = IsInclude;

            // Each child becomes one OR alternative. An AND child groups its properties so they
            // must all hold together.
            foreach (XmlElement childElement in ContentElement.ChildNodes)
            {
                // For example, an Include holding a property A=1 and an AND of properties B=2 and
                // C=3 gives two alternatives: [A=1] and [B=2, C=3].
                ADCommonType.LogicInExProperty m_LogicInExProperty = new ADCommonType.LogicInExProperty();

                //if it is and logic
                if (childElement.Name.Equals("AND"))
                {
                    // Inside AND, children other than property, Include or Exclude are ignored.
                    // Each property adds one more condition that must hold together with the
                    // others.
                    foreach (XmlElement grandsonElement in childElement.ChildNodes)
                    {
                        ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                        //raw property input
                        if (grandsonElement.Name.Equals("property"))
                        {
                            m_InExProperty.m_Key = grandsonElement.GetAttribute("key");
                            m_InExProperty.m_Value = grandsonElement.GetAttribute("value");
                            m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                        }
                        else if (grandsonElement.Name.Equals("Include") || grandsonElement.Name.Equals("Exclude"))
                        {
                            // A nested Include or Exclude inside AND sets its own m_IsInclude from
                            // its element name.
                            RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, grandsonElement, true);
                        }
                    }
                }
                else
                {
                    // Any child that is not AND is read as a single property, whatever its element
                    // name.
                    ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                    m_InExProperty.m_Key = childElement.GetAttribute("key");
                    m_InExProperty.m_Value = childElement.GetAttribute("value");
                    m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                    // false means this property's own first child is looked at for a nested
                    // Include or Exclude that narrows this alternative.
                    RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, childElement, false);
                }
                // Alternatives are appended in document order, including those whose key and value
                // are both empty.
                m_BasicTestItem.m_InExclusion.m_ORInExclusionList.Add(m_LogicInExProperty);
            }
        }

        private void AddInExProperty(ADCommonType.DeviceCheck m_DeviceCheck, XmlElement ContentElement, bool IsInclude)
        {
            // This mirrors the BasicTestItem overload with the same rules, so edits should be made
            // to both.
            m_DeviceCheck.m_InExclusion.m_IsInclude = IsInclude;
            foreach (XmlElement childElement in ContentElement.ChildNodes)
            {
                ADCommonType.LogicInExProperty m_LogicInExProperty = new ADCommonType.LogicInExProperty();

                //if it is and logic
                if (childElement.Name.Equals("AND"))
                {
                    foreach (XmlElement grandsonElement in childElement.ChildNodes)
                    {
                        ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                        //raw property input
                        if (grandsonElement.Name.Equals("property"))
                        {
                            m_InExProperty.m_Key = grandsonElement.GetAttribute("key");
                            m_InExProperty.m_Value = grandsonElement.GetAttribute("value");
                            m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                        }
                        else if (grandsonElement.Name.Equals("Include") || grandsonElement.Name.Equals("Exclude"))
                        {
                            RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, grandsonElement, true);
                        }
                    }
                }
                else
                {
                    ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                    m_InExProperty.m_Key = childElement.GetAttribute("key");
                    m_InExProperty.m_Value = childElement.GetAttribute("value");
                    m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                    RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, childElement, false);
                }
                // Each alternative, including one built from an AND group, is added as a single
                // entry.
                m_DeviceCheck.m_InExclusion.m_ORInExclusionList.Add(m_LogicInExProperty);
            }
        }

        /// <summary>
        /// With IsANDChild true, ParentElement is itself the Include or Exclude element. With false
        /// it is a property whose first child holds the nested rule. Recursion goes as deep as the
        /// XML nests, with no depth limit.
        /// </summary>
        private void RecursiveAddInExProperty(ADCommonType.InExclusion ParentInExclusion, XmlElement ParentElement, bool IsANDChild)
        {
            XmlNodeList childNodes;

            if (IsANDChild)
            {
                childNodes = ParentElement.ChildNodes;
                // Any name other than exactly "Include" sets m_IsInclude to false. In this mode
                // the element is always named Include or Exclude.
                ParentInExclusion.m_IsInclude = ParentElement.Name.Equals("Include");
            }
            else
            {
                // A property with no children ends the recursion.
                if (ParentElement.ChildNodes.Count == 0)
                    return;
                else
                {
                    // A property that has children takes its nested rule from the first child
                    // alone.
                    XmlNodeList nextInExList = ParentElement.ChildNodes;
                    // Only the first child is read and the others are ignored. For example, a
                    // property with both Include and Exclude children keeps only the Include.
                    childNodes = nextInExList[0].ChildNodes;
                    // If that first child is neither Include nor Exclude, its children are still
                    // read, and the nested rule counts as an exclusion.
                    ParentInExclusion.m_IsInclude = nextInExList[0].Name.Equals("Include");
                }
            }

            // Children here are turned into alternatives the same way AddInExProperty turns them,
            // but into the nested InExclusion rather than the top-level one.
            foreach (XmlElement childElement in childNodes)
            {
                ADCommonType.LogicInExProperty m_LogicInExProperty = new ADCommonType.LogicInExProperty();
                //if it is and logic
                if (childElement.Name.Equals("AND"))
                {
                    foreach (XmlElement grandsonElement in childElement.ChildNodes)
                    {
                        ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                        //raw property input
                        if (grandsonElement.Name.Equals("property"))
                        {
                            m_InExProperty.m_Key = grandsonElement.GetAttribute("key");
                            m_InExProperty.m_Value = grandsonElement.GetAttribute("value");
                            m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                        }
                        else if (grandsonElement.Name.Equals("Include") || grandsonElement.Name.Equals("Exclude"))
                        {
                            RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, grandsonElement, true);
                        }
                    }
                }
                else
                {
                    ADCommonType.InExProperty m_InExProperty = new ADCommonType.InExProperty();
                    m_InExProperty.m_Key = childElement.GetAttribute("key");
                    m_InExProperty.m_Value = childElement.GetAttribute("value");
                    m_LogicInExProperty.m_ANDInExPropertyList.Add(m_InExProperty);
                    RecursiveAddInExProperty(m_LogicInExProperty.m_InExclusion, childElement, false);
                }
                // Nested alternatives are OR-ed within ParentInExclusion, the InExclusion owned by
                // the enclosing alternative.
                ParentInExclusion.m_ORInExclusionList.Add(m_LogicInExProperty);
            }
        }

    }
}

using System;
using System.Collections;
using System.Management;
using System.Xml;
using System.Text;
using System.IO;


namespace Alririo.CareCenter.ACCRecoveryPlg
{
	/// <summary>
	/// ModuleMetaData is for parsing the metadata XML file.
	/// </summary>
	public class ModuleMetaData
    {
        /// <summary>
        /// Root folder for AutoRun modules; GetTruePath builds "&lt;this
        /// folder&gt;\&lt;TypeClassName&gt;\&lt;Module_Name&gt;" under it, plus a two-character
        /// country folder for GUI modules.
        /// </summary>
        public const string AutorunXFolder = @"C:\OEM\Preload\AutorunX";
		#region Public Member Variables

		/// <summary>
		/// The process list for normal installation.
		/// </summary>
		public ArrayList ProcessList;

		/// <summary>
		/// The process list for reinstallation.
		/// </summary>
		public ArrayList ReinstallProcessList;

		/// <summary>
		/// The registry item list for checking the module is installed or not.
		/// </summary>
		public ArrayList RegItemList;

		/// <summary>
		/// Cache for TypeClassName; it stays null until GetTypeClass runs, and stays null after it
		/// when the first character of Type_PN matches no known class.
		/// </summary>
		private string _TypeClassName;

		/// <summary>
		/// Cache for TruePath; while null, each read recomputes the path through GetTruePath.
		/// </summary>
		private string _TruePath;

		/// <summary>
		///  ModulePN from root element
		/// </summary>
		public string ModulePN { get; set; }

		/// <summary>
		///  Name from Creator element.
		/// </summary>
		public string Creator_Name { get; set; }

		/// <summary>
		///  PN from Creator element.
		/// </summary>
		public string Creator_PN { get; set; }

		/// <summary>
		///  Name from Type element.
		/// </summary>
		public string Type_Name { get; set; }

		/// <summary>
		///  PN from Type element.
		/// </summary>
		public string Type_PN { get; set; }

		/// <summary>
		///  Name from Module element.
		/// </summary>
		public string Module_Name { get; set; }

		/// <summary>
		///  PN from Module element.
		/// </summary>
		public string Module_PN { get; set; }
        
		/// <summary>
		///  Class from Module element.
		/// </summary>
		public string Module_Class { get; set; }

		/// <summary>
		///  Provider from Module element.
		/// </summary>
		public string Module_Provider { get; set; }

		/// <summary>
		///  Serial from Module element.
		/// </summary>
		public string Module_Serial { get; set; }

		/// <summary>
		///  GUID from Module element.
		/// </summary>
		public string Module_GUID { get; set; }

		/// <summary>
		///  Alias from Module element.
		/// </summary>
		public string Module_Alias { get; set; }

		/// <summary>
		/// Filter of WOS meta data, CPU
		/// </summary>
		public string WOS_CPU { get; set; }

		/// <summary>
		/// Filter of WOS meta data, SKU
		/// </summary>
		public string WOS_SKU { get; set; }

		/// <summary>
		/// Filter of WOS meta data, PN
		/// </summary>
		public string WOS_PN { get; set; }

		/// <summary>
		/// Element 'Lang'.
		/// </summary>
		public string Lang { get; set; }

		/// <summary>
		/// Element 'ModuleVersion'.
		/// </summary>
		public string ModuleVersion { get; set; }

		/// <summary>
		/// Element 'OptionVersion'.
		/// </summary>
		public string OptionVersion { get; set; }

		/// <summary>
		/// Element 'ProjectCodeName'.
		/// </summary>
		public string ProjectCodeName { get; set; }

		/// <summary>
		/// Element 'ModuleTimeout'.
		/// </summary>
		public int ModuleTimeout { get; set; }

		/// <summary>
		/// Element 'InstallPeriod'.
		/// </summary>
		public INSTALLPERIOD InstallPeriod { get; set; }

		/// <summary>
		/// Element 'InstallPath'
		/// </summary>
		public string InstallPath { get; set; }

		/// <summary>
		/// Element 'Description'
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Element 'Reboot'.
		/// </summary>
		public bool Reboot { get; set; }

		/// <summary>
		/// Element 'Delete'.
		/// </summary>
		public bool Delete { get; set; }

		/// <summary>
		/// Element 'AutoRun'.
		/// </summary>
		public bool AutoRun { get; set; }

		/// <summary>
		/// Gets the actual installation type class name of this module. Values are "APP", "DRV", "SET", "HOT", "OPK", "GUI".
		/// </summary>
		public string TypeClassName
		{
			// Lazy read. GetTypeClass reads Type_PN[0], so Type_PN must be set and non-empty
			// before the first read. If the result is null, the lookup runs again on every read.
			get { return _TypeClassName != null ? _TypeClassName : GetTypeClass(); }
		}

		/// <summary>
		/// Gets the true path of this module. If attribute 'AutoRun' equals "True", the value of member variable 
		/// 'TruePath' will be set as "C:\OEM\Preload\AutorunX\TypeClassName\Module_Name", e.g. "C:\OEM\Preload\AutorunX\HOT\PowerSettings".
		/// Otherwise the value of member variable 'TruePath' will just be set as "InstallPath".
		/// </summary>
		public string TruePath
		{
            // Once a path is computed or assigned it is reused. Later changes to AutoRun,
            // InstallPath, Module_Name or Type_PN do not change it until the property is set back
            // to null.
            get { return _TruePath != null ? _TruePath : GetTruePath(); }
            set { _TruePath = value; }
		}
        #endregion

        #region Basic constructor & member functions

		/// <summary>
		/// Initialize this object of ModuleMetaData class.
		/// </summary>
		public ModuleMetaData()
		{
			// All three lists start empty rather than null, so the Parse* and Add* methods and
			// WriteXMLFile can append to them or enumerate them without null checks.
			ProcessList = new ArrayList();
			ReinstallProcessList = new ArrayList();
			RegItemList = new ArrayList();
		}

		/// <summary>
		/// Initialize this object of ModuleMetaData class and setup the process list from XML file.
		/// </summary>
		public ModuleMetaData(string FullFileName, bool isEncrypted=false)
			: this()
		{
			// The lists are created by this() first, so parsing appends to empty lists.
			ReadXMLFile(FullFileName, isEncrypted);
        }

		/// <summary>
		/// Parse MetaData.xml and construct content of this instance.
		/// </summary>
		/// <param name="FullFileName">The full-path file name of MetaData.xml.</param>
		public virtual void ReadXMLFile(string FullFileName, bool isEncrypted=false)
		{
			// Only null and empty names are rejected here; a missing file is reported by the next
			// check.
			if (FullFileName == null || FullFileName.Length == 0)
				throw new ArgumentNullException("FullFileName", "FullFileName cannot be null or empty string.");

			if (!File.Exists(FullFileName))
				throw new FileNotFoundException("ReadXMLFile failed. The xml file '" + FullFileName + "' not found.", FullFileName);

			XmlDocument XMLObj = new XmlDocument();
			// A null resolver stops the document from fetching external entities or DTDs while it
			// loads.
			XMLObj.XmlResolver = null;

			if(isEncrypted)
			{
				string outbuf = null;
				// Decrypts into outbuf, and the XML is parsed from that string. The file on disk
				// is left encrypted.
				CRYPTRESULT cr = CryptData.DecryptFile(FullFileName, ref outbuf, "CRYPT_PASSWORD_PLACEHOLDER");
				if (cr == CRYPTRESULT.CRYPT_SUCCESS)
				{
					XMLObj.LoadXml(outbuf);
				}
				else
				{
					// Any result other than CRYPT_SUCCESS aborts the load, and the result code goes
					// into the message.
					throw new Exception("Decryption Failed. Error Code: " + cr);
				}
			}
			else
			{
				XMLObj.Load(FullFileName);
			}

			ReadXML(XMLObj);
		}

		/// <summary>
		/// Parse XML object and construct content of this instance.
		/// </summary>
		/// <param name="XMLObj">The XML object to be parsed.</param>
		public virtual void ReadXML(XmlDocument XMLObj)
		{
			// Parse <ModuleInfo> element
			XmlNodeList ModuleInfoObjList = XMLObj.GetElementsByTagName("ModuleInfo");
			// Exactly one <ModuleInfo> must appear anywhere in the document. Both zero and two or
			// more are rejected.
			if (ModuleInfoObjList.Count != 1)
				throw new Exception("ReadXML Failed. Wrong number of <ModuleInfo> elements.");

			ParseModuleInfo(ModuleInfoObjList[0]);

		}

		/// <summary>
		/// Generate XML file by the module content of this instance.
		/// </summary>
		/// <param name="FullFileName">The full-path file name of metadata to be generated.</param>
		public virtual void WriteXMLFile(string FullFileName, bool isEncrypted=false)
		{
			// Creating the writer overwrites any existing file at this path.
			if (FullFileName == null || FullFileName.Length == 0)
				throw new ArgumentNullException("FullFileName", "FullFileName cannot be null or empty string.");

			// Create the XML file.
			using (XmlTextWriter Writer = new XmlTextWriter(FullFileName, Encoding.Unicode))
			{
				// Indented output so the metadata stays readable by hand when it is not encrypted.
				Writer.Formatting = Formatting.Indented;

				// The element order below is not what ParseModuleInfo depends on, because it looks
				// children up by name. The names, though, must match the ones it reads.
				Writer.WriteStartElement("ModuleInfo");

				//
				// Write ModulePN
				//
				Writer.WriteElementString("ModulePN", ModulePN != null ? ModulePN : string.Empty);

				//
				// Write Creator
				//
				Writer.WriteStartElement("Creator");
				// Each attribute falls back to "" the same way, so a written file never lacks an
				// attribute that the parser looks for.
				Writer.WriteAttributeString("Name", Creator_Name != null ? Creator_Name : string.Empty);
				Writer.WriteAttributeString("PN", Creator_PN != null ? Creator_PN : string.Empty);
				Writer.WriteEndElement();

				//
				// Write Type
				//
				Writer.WriteStartElement("Type");
				Writer.WriteAttributeString("Name", Type_Name != null ? Type_Name : string.Empty);
				Writer.WriteAttributeString("PN", Type_PN != null ? Type_PN : string.Empty);
				Writer.WriteEndElement();

				//
				// Write Module
				//
				Writer.WriteStartElement("Module");
				// Module_Alias is not written, so after a write and read-back it comes back null.
				Writer.WriteAttributeString("Name", Module_Name != null ? Module_Name : string.Empty);
				Writer.WriteAttributeString("PN", Module_PN != null ? Module_PN : string.Empty);
				Writer.WriteAttributeString("Class", Module_Class != null ? Module_Class : string.Empty);
				Writer.WriteAttributeString("Provider", Module_Provider != null ? Module_Provider : string.Empty);
				Writer.WriteAttributeString("Serial", Module_Serial != null ? Module_Serial : string.Empty);
				Writer.WriteAttributeString("GUID", Module_GUID != null ? Module_GUID : string.Empty);
				Writer.WriteEndElement();

				//
				// Write WOS
				//
				Writer.WriteStartElement("WOS");
				Writer.WriteAttributeString("CPU", WOS_CPU != null ? WOS_CPU : string.Empty);
				Writer.WriteAttributeString("SKU", WOS_SKU != null ? WOS_SKU : string.Empty);
				Writer.WriteAttributeString("PN", WOS_PN != null ? WOS_PN : string.Empty);
				Writer.WriteEndElement();

				//
				// Write other elements under <ModuleInfo>
				//
				Writer.WriteElementString("Lang", Lang != null ? Lang : string.Empty);
				Writer.WriteElementString("ModuleVersion", ModuleVersion != null ? ModuleVersion : string.Empty);
				Writer.WriteElementString("OptionVersion", OptionVersion != null ? OptionVersion : string.Empty);
				Writer.WriteElementString("ProjectCodeName", ProjectCodeName != null ? ProjectCodeName : string.Empty);
				// Written with the current culture's integer format; ParseModuleTimeout reads it
				// with int.Parse.
				Writer.WriteElementString("ModuleTimeout", ModuleTimeout.ToString());
				// The spelling "InstallPreiod" must match the name read in ParseModuleInfo, or the
				// install period is lost on read-back.
				Writer.WriteElementString("InstallPreiod", CommUtils.GetPeriodString(InstallPeriod));
				// bool.ToString gives "True" or "False", which the parser compares against "True"
				// ignoring case.
				Writer.WriteElementString("Reboot", Reboot.ToString());
				Writer.WriteElementString("Delete", Delete.ToString());

				//
				// Write the ProcessList for Reinstallation
				//
				Writer.WriteStartElement("ReinstallProcessList");
				// Reinstall processes carry no Period, Check or OS filters, which matches what
				// ParseReinstallProcessList reads back.
				foreach (Process RiP in ReinstallProcessList)
				{
					Writer.WriteStartElement("Process");
					// Order and Timeout are always written as numbers, because the string Process
					// constructor int.Parses both and throws if either is missing or empty.
					Writer.WriteAttributeString("Order", RiP.Order.ToString());
					Writer.WriteAttributeString("Exec", RiP.Exec != null ? RiP.Exec : string.Empty);
					Writer.WriteAttributeString("Params", RiP.Params != null ? RiP.Params : string.Empty);
					Writer.WriteAttributeString("RetCode", RiP.RetCode != null ? RiP.RetCode : string.Empty);
					Writer.WriteAttributeString("Timeout", RiP.Timeout.ToString());
					Writer.WriteEndElement();
				}
				// Closes <ReinstallProcessList>. It is written even when the list is empty, and
				// the parser then adds nothing.
				Writer.WriteEndElement();

				//
				// Write the rest elements
				//
				Writer.WriteElementString("AutoRun", AutoRun.ToString());
				Writer.WriteElementString("InstallPath", InstallPath != null ? InstallPath : string.Empty);
				Writer.WriteElementString("Description", Description != null ? Description : string.Empty);

				//
				// Write the ProcessList
				//
				Writer.WriteStartElement("ProcessList");
				// Items are written in list order. Read-back keeps this order and also the stored
				// Order values, even when those no longer match the positions.
				foreach (Process Pi in this.ProcessList)
				{
					Writer.WriteStartElement("Process");
					Writer.WriteAttributeString("Period", CommUtils.GetPeriodString(Pi.Period));
					Writer.WriteAttributeString("Order", Pi.Order.ToString());
					Writer.WriteAttributeString("Exec", Pi.Exec != null ? Pi.Exec : string.Empty);
					Writer.WriteAttributeString("Params", Pi.Params != null ? Pi.Params : string.Empty);
					Writer.WriteAttributeString("RetCode", Pi.RetCode != null ? Pi.RetCode : string.Empty);
					Writer.WriteAttributeString("Timeout", Pi.Timeout.ToString());
					Writer.WriteAttributeString("Check", Pi.Check.ToString());
					Writer.WriteAttributeString("OS-Sku", Pi.Sku != null ? Pi.Sku : string.Empty);
					Writer.WriteAttributeString("OS-Language", Pi.Lang != null ? Pi.Lang : string.Empty);
					Writer.WriteAttributeString("Country", Pi.Country != null ? Pi.Country : string.Empty);
					Writer.WriteEndElement();
				}
				Writer.WriteEndElement();

				//
				// Write the RegItemList
				//
				Writer.WriteStartElement("RegItemList");
				foreach (RegItem Ri in this.RegItemList)
				{
					Writer.WriteStartElement("Item");
					// Index must be written because the string RegItem constructor int.Parses it.
					Writer.WriteAttributeString("Index", Ri.Index.ToString());
					Writer.WriteAttributeString("Validation", CommUtils.GetValidationString(Ri.Validation));
					Writer.WriteAttributeString("DisplayName", Ri.DisplayName != null ? Ri.DisplayName : string.Empty);
					Writer.WriteAttributeString("Version", Ri.Version != null ? Ri.Version : string.Empty);
					Writer.WriteAttributeString("Check", Ri.Check.ToString());
					Writer.WriteEndElement();
				}
				Writer.WriteEndElement();

				//
				// Close the XML XmlTextWriter.
				//
				Writer.WriteEndElement();
			}

			if (isEncrypted)
			{
				// Encrypts the finished file in place, with the same path as source and
				// destination. It runs only after the writer has been disposed.
				CRYPTRESULT cr = CryptData.EncryptFile(FullFileName, FullFileName, "CRYPT_PASSWORD_PLACEHOLDER");
				if (cr != CRYPTRESULT.CRYPT_SUCCESS)
				{
					// The plain XML file stays on disk if encryption fails.
					throw new Exception("Cannot encrypt the file '" + FullFileName + "'.");
				}
			}
		}


		#endregion

		#region Support functions of ReadXML function

		/// <summary>
		/// Every scalar field is assigned, and missing elements become null or false. Re-reading
		/// into the same instance therefore replaces these fields, while the process and registry
		/// lists keep their old items and gain the new ones.
		/// </summary>
		protected virtual void ParseModuleInfo(XmlNode XMLModuleInfoNodeObj)
		{
			ModulePN = XMLModuleInfoNodeObj["ModulePN"] != null ? XMLModuleInfoNodeObj["ModulePN"].InnerText : null;
			Lang = XMLModuleInfoNodeObj["Lang"] != null ? XMLModuleInfoNodeObj["Lang"].InnerText : null;
			ModuleVersion = XMLModuleInfoNodeObj["ModuleVersion"] != null ? XMLModuleInfoNodeObj["ModuleVersion"].InnerText : null;
			OptionVersion = XMLModuleInfoNodeObj["OptionVersion"] != null ? XMLModuleInfoNodeObj["OptionVersion"].InnerText : null;
			ProjectCodeName = XMLModuleInfoNodeObj["ProjectCodeName"] != null ? XMLModuleInfoNodeObj["ProjectCodeName"].InnerText : null;
			InstallPath = XMLModuleInfoNodeObj["InstallPath"] != null ? XMLModuleInfoNodeObj["InstallPath"].InnerText : null;
			Description = XMLModuleInfoNodeObj["Description"] != null ? XMLModuleInfoNodeObj["Description"].InnerText : null;
			// Only "True" in any letter case gives true. "1", "yes" or an empty element give
			// false.
			Reboot = XMLModuleInfoNodeObj["Reboot"] != null ? string.Compare(XMLModuleInfoNodeObj["Reboot"].InnerText, "True", true) == 0 : false;
			Delete = XMLModuleInfoNodeObj["Delete"] != null ? string.Compare(XMLModuleInfoNodeObj["Delete"].InnerText, "True", true) == 0 : false;
			AutoRun = XMLModuleInfoNodeObj["AutoRun"] != null ? string.Compare(XMLModuleInfoNodeObj["AutoRun"].InnerText, "True", true) == 0 : false;

			// Looks up "InstallPreiod", the same name WriteXMLFile writes. A missing element
			// leaves InstallPeriod unchanged.
			ParseInstallPeriod(XMLModuleInfoNodeObj["InstallPreiod"]);
			ParseCreator(XMLModuleInfoNodeObj["Creator"]);
			ParseType(XMLModuleInfoNodeObj["Type"]);
			ParseModule(XMLModuleInfoNodeObj["Module"]);
			ParseModuleTimeout(XMLModuleInfoNodeObj["ModuleTimeout"]);
			ParseWOS(XMLModuleInfoNodeObj["WOS"]);
			ParseReinstallProcessList(XMLModuleInfoNodeObj["ReinstallProcessList"]);
			ParseProcessList(XMLModuleInfoNodeObj["ProcessList"]);
			ParseRegItemList(XMLModuleInfoNodeObj["RegItemList"]);
		}

		/// <summary>
		/// Keeps the existing InstallPeriod when the element is absent.
		/// </summary>
		protected virtual void ParseInstallPeriod(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;
			InstallPeriod = CommUtils.ReadPeriod(XMLNodeObj.InnerText);
		}

		protected virtual void ParseCreator(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			// Each missing attribute sets its field to null, so a <Creator> element that is
			// present replaces both fields.
			XmlAttributeCollection Attrs = XMLNodeObj.Attributes;
			Creator_Name = Attrs["Name"] != null ? Attrs["Name"].InnerText : null;
			Creator_PN = Attrs["PN"] != null ? Attrs["PN"].InnerText : null;
		}

		protected virtual void ParseType(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			// Type_PN set here drives GetTypeClass; its first character selects the class.
			XmlAttributeCollection Attrs = XMLNodeObj.Attributes;
			Type_Name = Attrs["Name"] != null ? Attrs["Name"].InnerText : null;
			Type_PN = Attrs["PN"] != null ? Attrs["PN"].InnerText : null;
		}

		protected virtual void ParseModule(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			XmlAttributeCollection Attrs = XMLNodeObj.Attributes;
			// Alias is read here but never written by WriteXMLFile.
			Module_Alias = Attrs["Alias"] != null ? Attrs["Alias"].InnerText : null;
			Module_Class = Attrs["Class"] != null ? Attrs["Class"].InnerText : null;
			Module_GUID = Attrs["GUID"] != null ? Attrs["GUID"].InnerText : null;
			Module_Name = Attrs["Name"] != null ? Attrs["Name"].InnerText : null;
			Module_PN = Attrs["PN"] != null ? Attrs["PN"].InnerText : null;
			Module_Provider = Attrs["Provider"] != null ? Attrs["Provider"].InnerText : null;
			Module_Serial = Attrs["Serial"] != null ? Attrs["Serial"].InnerText : null;
		}

		/// <summary>
		/// An absent element keeps the current timeout. An empty or unparsable value sets it to 0,
		/// so a bad timeout never stops the load.
		/// </summary>
		protected virtual void ParseModuleTimeout(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			if (XMLNodeObj.InnerText == string.Empty)
			{
				ModuleTimeout = 0;
				return;
			}

			try
			{
				// int.Parse uses the current culture and throws on values outside the int range;
				// the catch below turns these into 0.
				ModuleTimeout = int.Parse(XMLNodeObj.InnerText);
			}
			catch
			{
				ModuleTimeout = 0; 
			}
		}

		protected virtual void ParseWOS(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			XmlAttributeCollection Attrs = XMLNodeObj.Attributes;
			WOS_CPU = Attrs["CPU"] != null ? Attrs["CPU"].InnerText : null;
			WOS_PN = Attrs["PN"] != null ? Attrs["PN"].InnerText : null;
			WOS_SKU = Attrs["SKU"] != null ? Attrs["SKU"].InnerText : null;
		}

		/// <summary>
		/// Every child node is treated as a &lt;Process&gt;. A comment or whitespace node has no
		/// attribute collection and would fail here.
		/// </summary>
		protected virtual void ParseReinstallProcessList(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			foreach (XmlNode Node in XMLNodeObj.ChildNodes)
			{
				XmlAttributeCollection Attrs = Node.Attributes;
				string Order = Attrs["Order"] != null ? Attrs["Order"].InnerText : null;
				string Exec = Attrs["Exec"] != null ? Attrs["Exec"].InnerText : null;
				string Params = Attrs["Params"] != null ? Attrs["Params"].InnerText : null;
				string RetCode = Attrs["RetCode"] != null ? Attrs["RetCode"].InnerText : null;
				string Timeout = Attrs["Timeout"] != null ? Attrs["Timeout"].InnerText : null;

				// The string constructor int.Parses Order and Timeout, so a missing attribute
				// makes the whole ReadXML call throw.
				ReinstallProcessList.Add(new Process(Order, Timeout, Exec, Params, RetCode, null, null, null, null, null));
			}
		}

		protected virtual void ParseProcessList(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			// As with reinstall processes, every child must be an element with numeric Order and
			// Timeout attributes.
			foreach (XmlNode Node in XMLNodeObj.ChildNodes)
			{
				XmlAttributeCollection Attrs = Node.Attributes;
				string Order = Attrs["Order"] != null ? Attrs["Order"].InnerText : null;
				string Exec = Attrs["Exec"] != null ? Attrs["Exec"].InnerText : null;
				string Params = Attrs["Params"] != null ? Attrs["Params"].InnerText : null;
				string RetCode = Attrs["RetCode"] != null ? Attrs["RetCode"].InnerText : null;
				string Timeout = Attrs["Timeout"] != null ? Attrs["Timeout"].InnerText : null;
				string Check = Attrs["Check"] != null ? Attrs["Check"].InnerText : null;
				string Period = Attrs["Period"] != null ? Attrs["Period"].InnerText : null;
				string Sku = Attrs["OS-Sku"] != null ? Attrs["OS-Sku"].InnerText : null;
				string Lang = Attrs["OS-Language"] != null ? Attrs["OS-Language"].InnerText : null;
				string Country = Attrs["Country"] != null ? Attrs["Country"].InnerText : null;
				// The XML attribute names "OS-Sku" and "OS-Language" map to Sku and Lang here and
				// in WriteXMLFile.
				ProcessList.Add(new Process(Order, Timeout, Exec, Params, RetCode, Period, Sku, Lang, Country, Check));
			}
		}

		protected virtual void ParseRegItemList(XmlNode XMLNodeObj)
		{
			if (XMLNodeObj == null) return;

			// Every child must be an element with a numeric Index attribute, or the RegItem
			// constructor throws.
			foreach (XmlNode Node in XMLNodeObj.ChildNodes)
			{
				XmlAttributeCollection Attrs = Node.Attributes;
				string Index = Attrs["Index"] != null ? Attrs["Index"].InnerText : null;
				string DisplayName = Attrs["DisplayName"] != null ? Attrs["DisplayName"].InnerText : null;
				string Version = Attrs["Version"] != null ? Attrs["Version"].InnerText : null;
				string Check = Attrs["Check"] != null ? Attrs["Check"].InnerText : null;
				string Validation = Attrs["Validation"] != null ? Attrs["Validation"].InnerText : null;
				RegItemList.Add(new RegItem(Index, DisplayName, Version, Check, Validation));
			}
		}

		#endregion

		#region The functions of handling the Process and RegItem.

		/// <summary>
		/// Gets the last installation period of the process, even the 'InstallPeriod' equals INSTALLPERIOD.MULTIPLE.
		/// </summary>
		/// <returns>Returns the last INSTALLPERIOD enumeration value.</returns>
		public INSTALLPERIOD GetLastInstallPeriod()
		{
			// For MULTIPLE, the result is the Period of the last entry in ProcessList, so the list
			// must not be empty then (Count-1 would be -1).
			if (InstallPeriod == INSTALLPERIOD.MULTIPLE)
				return ((Process)ProcessList[ProcessList.Count-1]).Period;

			return InstallPeriod;
		}

		/// <summary>
		/// Gets the installation process list at the specified installation period.
		/// </summary>
		/// <param name="Period">The specified installation period.</param>
		/// <returns>Returns an ArrayList object contains the installation process list.</returns>
		public virtual ArrayList GetProcessList(INSTALLPERIOD Period)
		{
			// ALL, or a period equal to the module's own, returns the live list itself. Callers
			// that change it change this module.
			if (Period == INSTALLPERIOD.ALL || Period == InstallPeriod)
				return ProcessList;

			// For MULTIPLE, a new list holds only the processes whose Period matches, which may be
			// empty. For other periods that don't match, the result is null.
			if (InstallPeriod == INSTALLPERIOD.MULTIPLE)
			{
				ArrayList Pl = new ArrayList();
				foreach (Process P in ProcessList)
					if (P.Period == Period)
						Pl.Add(P);
				return Pl;
			}

			return null;
		}

		/// <summary>
		/// Add a process to this module.
		/// </summary>
		/// <param name="Order">The expected index in process list. If Order is a negative integer or 
		/// greater than the count of current process list, this new process will be appended at the end of 
		/// process list.</param>
		/// <param name="Timeout">The timeout value. The value is in seconds used to indicate the process will be terminated after specified seconds.</param>
		/// <param name="Exec">The executable or batch file name.</param>
		/// <param name="Params">The parameters of the executable or batch file.</param>
		/// <param name="RetCode">Expected succeed return code.</param>
		/// <param name="Period">The installation period that the process to be applied.</param>
		/// <param name="Sku">Suitable for OS SKU types like the META information.</param>
		/// <param name="Lang">Filter of OS language, will be '!' if OS language is exclusion filter.</param>
		/// <param name="Country">The SCC country and region information, will be '!' if the country is exclusion filter.</param>
		public virtual void AddProcess(int Order, int Timeout, string Exec, string Params=null, string RetCode=null, 
			INSTALLPERIOD Period=INSTALLPERIOD.UNDEFINED, string Sku=null, string Lang=null, string Country=null, bool Check=false)
		{
			// Out-of-range orders append and take Order = current Count, e.g. 3 items and Order 7
			// gives Order 3. An Order equal to Count also appends. An insert shifts later items
			// without renumbering their Order values.
			if (Order < 0 || Order >= this.ProcessList.Count)
				ProcessList.Add(new Process(ProcessList.Count, Timeout, Exec, Params, RetCode, Period, Sku, Lang, Country, Check));
			else
				ProcessList.Insert(Order, new Process(Order, Timeout, Exec, Params, RetCode, Period, Sku, Lang, Country, Check));
		}

		/// <summary>
		/// Add a process to this module.
		/// </summary>
		/// <param name="Order">The expected index in process list. If Order is a negative integer or 
		/// greater than the count of current process list, this new process will be appended at the end of 
		/// process list.</param>
		/// <param name="Timeout">The timeout value. The value is in seconds used to indicate the process will be terminated after specified seconds.</param>
		/// <param name="Exec">The executable or batch file name.</param>
		/// <param name="Params">The parameters of the executable or batch file.</param>
		/// <param name="RetCode">Expected succeed return code.</param>
		public virtual void AddReinstallProcess(int Order, int Timeout, string Exec, string Params = null, string RetCode = null)
		{
			// Same placement rule as AddProcess: append with Order = Count, or insert at Order
			// without renumbering the items after it.
			if (Order < 0 || Order >= this.ReinstallProcessList.Count)
				ReinstallProcessList.Add(new Process(ReinstallProcessList.Count, Timeout, Exec, Params, RetCode));
			else
				ReinstallProcessList.Insert(Order, new Process(Order, Timeout, Exec, Params, RetCode));
		}

		/// <summary>
		/// Add a registry item to this module.
		/// </summary>
		/// <param name="Index">The expected index in registry item list. If Index is a negative integer or 
		/// greater than the count of current registry item list, this new registry item will be appended at the end of 
		/// registry item list.</param>
		/// <param name="DisplayName">The target software name which can be found in the Add/Remove Program list (control panel).</param>
		/// <param name="Version">The expected software version should be equal/greater/less than current setting.</param>
		public virtual void AddRegItem(int Index, string DisplayName = null, string Version = null, bool Check=false, VALIDATIONMETHOD Validation = VALIDATIONMETHOD.METHOD_NONE)
		{
			// Same rule for registry items: append with Index = Count, or insert at Index without
			// renumbering later items.
			if (Index < 0 || Index >= this.RegItemList.Count)
				RegItemList.Add(new RegItem(RegItemList.Count, DisplayName, Version, Check, Validation));
			else
				RegItemList.Insert(Index, new RegItem(Index, DisplayName, Version, Check, Validation));
		}
		#endregion
		
		#region Type class and true path

		protected virtual string GetTypeClass()
		{
			// Only the first character of Type_PN counts, case-sensitively, so "A..." gives "APP"
			// and "a..." gives null.
			switch (Type_PN[0])
			{
				case 'A': // Application
					_TypeClassName = "APP";
					break;

				case 'D': // DRIVER
					_TypeClassName = "DRV";
					break;

				case 'S': // Setting
					_TypeClassName = "SET";
					break;

				case 'H': // Hotkey
					_TypeClassName = "HOT";
					break;

				case 'O': // OPK in package
					_TypeClassName = "OPK";
					break;

                case 'G': // GUI in package
                    _TypeClassName = "GUI";
                    break;

				default:
					_TypeClassName = null;
					break;
			}

			return _TypeClassName;
		}

		public virtual string GetTruePath()
		{
			if (AutoRun == true)
			{
                // Module_Name goes through CommUtils.ConvertInvalidFileName with ' ' as an
                // argument before it is used as a folder name. A null TypeClassName leaves an
                // empty path segment.
                _TruePath = AutorunXFolder + @"\" + TypeClassName + @"\" + CommUtils.ConvertInvalidFileName(Module_Name,' ');

                //Cross country folder for GUI module
                if (TypeClassName == "GUI")
                {
                    // GUI modules add one more folder from ModulePN characters 10 and 11. For
                    // example, a ModulePN of at least 12 characters with "TW" at index 10 adds
                    // "\TW". Shorter ModulePN values throw here.
                    _TruePath += @"\" + ModulePN.Substring(10, 2);
                }
			}
			else
			{
				// When AutoRun is false the path is InstallPath as read, which may be null.
				_TruePath = InstallPath;
			}

			return _TruePath;
		}

		#endregion
    
        #region Member Variables and classes

		/// <summary>
		/// The class to hold the recovery tools installation process data.
		/// </summary>
		public class Process
		{
			/// <summary>
			/// The process order.
			/// </summary>
			public int Order { get; set; }

			/// <summary>
			/// The timeout value. The value is in seconds used to indicate the process will be terminated after specified seconds.
			/// </summary>
			public int Timeout { get; set; }

			/// <summary>
			/// The executable or batch file name.
			/// </summary>
			public string Exec { get; set; }

			/// <summary>
			/// The parameters.
			/// </summary>
			public string Params { get; set; }

			/// <summary>
			/// The expected return code(s) if the module installed successfully.
			/// </summary>
			public string RetCode { get; set; }

			/// <summary>
			/// OS SKU filter; together with Lang and Country it is written as OS-Sku, OS-Language
			/// and Country.
			/// </summary>
			public string Sku { get; set; }
			public string Lang { get; set; }
			public string Country { get; set; }

			/// <summary>
			/// The check flag of this process.
			/// </summary>
			public bool Check { get; set; }

			/// <summary>
			/// The installation period that the process to be applied.
			/// </summary>
			public INSTALLPERIOD Period { get; set; }

			/// <summary>
			/// Parses string as a process object and initialize the fields of this process. This constructor usually used in 
			/// parsing XML file and string parameters should be based on charactar type.
			/// </summary>
			/// <param name="Order">The order of this process. **String type**</param>
			/// <param name="Timeout">The timeout value. **String type**</param>
			/// <param name="Exec">The executable or batch file name.</param>
			/// <param name="Params">The parameters of the executable or batch file.</param>
			/// <param name="RetCode">The expected return code(s) if the module installed successfully. **String type**</param>
			/// <param name="Period">The installation period that the process to be applied. **String type**</param>
			/// <param name="Sku">Suitable for OS SKU types like the META information.</param>
			/// <param name="Lang">Filter of OS language, will be '!' if OS language is exclusion filter.</param>
			/// <param name="Country">The SCC country and region information, will be '!' if the country is exclusion filter.</param>
			public Process(string Order="", string Timeout="", string Exec=null, string Params=null, string RetCode=null, 
							string Period=null, string Sku=null, string Lang=null, string Country=null, string Check=null)
			{
				// Order and Timeout must hold integers. The defaults "" and null both make
				// int.Parse throw, so callers must pass both.
				this.Order = int.Parse(Order);
				this.Timeout = int.Parse(Timeout);
				this.Exec = Exec;
				this.Params = Params;
				this.RetCode = RetCode;
				this.Sku = Sku;
				this.Lang = Lang;
				this.Country = Country;
				// A null or missing Check compares as not equal to "True", so it gives false.
				this.Check = string.Compare(Check, "True", true) == 0;
				// CommUtils.ReadPeriod receives null for reinstall processes, which carry no
				// Period attribute.
				this.Period = CommUtils.ReadPeriod(Period);
			}

			/// <summary>
			/// Initializes the fields of this process. This constructor usually used in 
			/// manual creating process object.
			/// </summary>
			/// <param name="Order">The order of this process.</param>
			/// <param name="Timeout">The timeout value.</param>
			/// <param name="Exec">The executable or batch file name.</param>
			/// <param name="Params">The parameters of the executable or batch file.</param>
			/// <param name="RetCode">The expected return code(s) if the module installed successfully.</param>
			/// <param name="Period">The installation period that the process to be applied.</param>
			/// <param name="Sku">Suitable for OS SKU types like the META information.</param>
			/// <param name="Lang">Filter of OS language, will be '!' if OS language is exclusion filter.</param>
            /// <param name="Country">The SCC country and region information, will be '!' if the country is exclusion filter.</param>
			public Process(int Order, int Timeout, string Exec, string Params=null, string RetCode=null, INSTALLPERIOD Period = INSTALLPERIOD.UNDEFINED,
							string Sku=null, string Lang=null, string Country=null, bool Check=false)
			{
				this.Order = Order;
				this.Timeout = Timeout;
				this.Exec = Exec;
				this.Params = Params;
				this.RetCode = RetCode;
				this.Period = Period;
				this.Sku = Sku;
				this.Lang = Lang;
				this.Country = Country;
				this.Check = Check;
			}
		}

		/// <summary>
		/// The class to hold the required package environment.
		/// </summary>
		public class RegItem
		{
			/// <summary>
			/// The order of the registry item.
			/// </summary>
			public int Index { get; set; }

			/// <summary>
			/// The target software name which can be found in the Add/Remove Program list (control panel).
			/// </summary>
			public string DisplayName { get; set; }

			/// <summary>
			/// The expected software version should be equal/greater/less than current setting.
			/// </summary>
			public string Version { get; set; }

			/// <summary>
			/// Written and read as "True" or "False".
			/// </summary>
			public bool Check { get; set; }

			/// <summary>
			/// Converted to and from text through CommUtils.GetValidationString and
			/// CommUtils.ReadValidation.
			/// </summary>
			public VALIDATIONMETHOD Validation { get; set; }

			/// <summary>
			/// Parses string as a registry item object and initialize the fields of this registry item. This constructor usually used in 
			/// parsing package metadata (package.xml) and string parameters should be based on charactar type.
			/// </summary>
			/// <param name="Index">The order of this registry item. **String type**</param>
			/// <param name="DisplayName">The target software name which can be found in the Add/Remove Program list (control panel).</param>
			/// <param name="Version">The expected software version should be equal/greater/less than current setting.</param>
			public RegItem(string Index="", string DisplayName=null, string Version=null, string Check=null, string Validation=null)
			{
				// Index must be an integer string; the default "" throws.
				this.Index = int.Parse(Index);
				this.DisplayName = DisplayName;
				this.Version = Version;
				// Anything other than "True", in any letter case, including null, gives false.
				this.Check = string.Compare(Check, "True", true) == 0;
				this.Validation = CommUtils.ReadValidation(Validation);
			}

			/// <summary>
			/// Initialize the fields of this registry item. This constructor usually used in 
			/// manual creating registry item object.
			/// </summary>
			/// <param name="Index">The order of this registry item.</param>
			/// <param name="DisplayName">The target software name which can be found in the Add/Remove Program list (control panel).</param>
			/// <param name="Version">The expected software version should be equal/greater/less than current setting.</param>
			public RegItem(int Index, string DisplayName = null, string Version = null, bool Check=false, VALIDATIONMETHOD Validation = VALIDATIONMETHOD.METHOD_NONE)
			{
				this.Index = Index;
				this.DisplayName = DisplayName;
				this.Version = Version;
				this.Check = Check;
				this.Validation = Validation;
			}
		}

        #endregion
    }

	public class eRySystemInfo
	{
		/// <summary>
		/// True when any Win32_SystemEnclosure reports chassis type 8, 9, 10 or 14. WMI errors and
		/// enclosures without ChassisTypes are swallowed, and the result is then false.
		/// </summary>
		public static bool IsNotebook()
		{
			bool isNotebook = false;
			ConnectionOptions oConn = null;
			// The current user's credentials are used, since Username and Password are null.
			oConn = new ConnectionOptions();
			oConn.Username = null;
			oConn.Password = null;

			ManagementScope localScope = new ManagementScope(@"root\cimv2", oConn);

			ObjectQuery objQuery = new ObjectQuery(@"SELECT * FROM Win32_SystemEnclosure");

			ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(localScope, objQuery);
			// Get runs the query at once, outside the try, so a failure to connect to WMI throws
			// to the caller.
			ManagementObjectCollection moc = objSearcher.Get();
			try
			{
				foreach (ManagementObject obj in moc)
				{
					try
					{
						// ChassisTypes is a uint16 array. A null value makes foreach throw, which
						// the inner catch skips for that enclosure only.
						foreach (UInt16 uType in (UInt16[]) obj["ChassisTypes"])
						{
							switch (uType)
							{
								case 8: // Portable
									isNotebook = true;
									break;
								case 9: // Laptop
									isNotebook = true;
									break;
								case 10:// Notebook
									isNotebook = true;
									break;
								case 14: // Sub Notebook
									isNotebook = true;
									break;
                                default:
                                    break;

                            }
						}//foreach
					}//try
                    catch
                    {
                    }
				}//foreach
			}//try
			catch (Exception)
			{
			}
			finally
			{
				moc.Dispose();
				objSearcher.Dispose();
			}
			// False when no enclosure matched.
			return isNotebook;
		}
	}
}

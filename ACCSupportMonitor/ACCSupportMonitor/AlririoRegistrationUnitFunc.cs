/*
 * Registers a machine's out-of-box data with a remote service, and adds the monitors that do this
 * work to the plugin host. WS_GREGV2_OOBE first finds the service base URL in two steps. It picks
 * or looks up a locator URL, downloads an XML document from it, saves a copy to
 * CommDef._GREG_WS_URL and reads the service address out of that copy. It then sends the files
 * that MonitorSendOOBE copies into ProgramData, either as a multipart JSON POST or through a SOAP
 * client. It returns true on a success reply or when the upload is skipped. MonitorPlugin creates
 * the OOBE monitor and the reminder monitor at most once each and adds them to the selector.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Linq;
using Alririo.CareCenter.Plugin;
using Alririo.CareCenter.ACCUtilities;
using CommLib;
using MonitorControlLib;
using System.Xml;
using System.ServiceModel;
using System.IO.IsolatedStorage;

using System.Management;
namespace ACCSupportMonitor
{ 
    /// <summary>
    /// Holds no state, so each call of WS_GREGV2_OOBE repeats the whole lookup and upload from the
    /// start.
    /// </summary>
    public class AlririoRegistrationUnitFunc
    {
        /// <summary>
        /// GREG V3 OOBE
        /// </summary>
        public bool WS_GREGV2_OOBE()
        {
            // The service base URL. It keeps the empty string unless a downloaded locator document
            // yields an address, and every later request in this method is built from it.
            string WS_URL = "";
            // The address the locator XML is downloaded from. If nothing sets it,
            // WebRequest.Create throws on the empty string, the empty catch swallows the error,
            // and WS_URL stays empty.
            string WS_URL_location = @"";

            // Only the presence of this file matters; its contents are never read. When it exists,
            // both branches use a fixed locator instead of the normal one.
            var isUATEnabled = File.Exists(CommDef._GREGUATEnableFile);
            // This flag decides the locator format here. Further down, it also decides whether the
            // V2 path posts JSON or calls the SOAP service.
            var isCheckV3Flag = CheckEnvironment.Instance.getRS3Flag();
            if (isCheckV3Flag)
            {
                try
                {

                    if (isUATEnabled)
                    {
                        WS_URL_location = @"https://go.registration.example/?id=84804";
                    }
                    else
                    {
                        WS_URL_location = @"https://go.registration.example/?id=84805";
                    }


                }
                catch (Exception)
                { }
                try
                {
                    // The locator reply must be XML text. A network or parse failure falls into
                    // the empty catch and leaves WS_URL unchanged.
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(WS_URL_location);
                    req.Method = "GET";
                    string sourceCode = new StreamReader(req.GetResponse().GetResponseStream()).ReadToEnd();

                    XmlDocument xmlDoc = new XmlDocument();
                    // With XmlResolver set to null, LoadXml does not fetch external DTDs or
                    // entities that the downloaded text refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(sourceCode);
                    String filename = CommDef._GREG_WS_URL;
                    // The document is saved before it is searched, so the copy on disk is written
                    // even when no element matches the country.
                    xmlDoc.Save(filename);

                    // In this format each country element carries isocode and wsUrl attributes.
                    // The first element whose isocode equals Tools.GetCountry() exactly, case
                    // included, wins and later duplicates are ignored. For example, with country
                    // "US", an element with isocode "us" does not match.
                    XmlNodeList list = xmlDoc.GetElementsByTagName("country");
                    string getWSUrl = "";
                    string country = Tools.GetCountry();
                    foreach (XmlElement xmlElement in list)
                    {
                        if (country == xmlElement.GetAttribute("isocode"))
                        {
                            getWSUrl = xmlElement.GetAttribute("wsUrl");
                            break;
                        }
                    }
                    // GetAttribute returns an empty string for a missing attribute, so a matching
                    // element without wsUrl leaves WS_URL empty.
                    if (getWSUrl != "")
                        WS_URL = getWSUrl;
                }
                catch (Exception)
                { }
            }
            else
            {
                // Without the flag, the locator comes from the UAT file test or, failing that,
                // from the url attribute of the matching country element in a local
                // URLRedirection.xml under ProgramData.
                try
                {

                    if (isUATEnabled)
                    {
                        WS_URL_location = @"https://go.registration.example/?id=73737";
                    }
                    else
                    {
                        string filename = CommDef._ProgramDataPath + @"\alririo\CareCenter\Registration\URLRedirection.xml";
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;

                        // A missing or malformed local file throws into the empty catch, and the
                        // locator stays empty.
                        doc.Load(filename);
                        XmlNodeList list = doc.GetElementsByTagName("country");

                        string country = Tools.GetCountry();
                        foreach (XmlElement xmlElement in list)
                        {
                            if (country == xmlElement.GetAttribute("isocode"))
                            {
                                WS_URL_location = xmlElement.GetAttribute("url");
                                break;
                            }
                        }
                    }


                }
                catch (Exception)
                { }
                try
                {
                    // This locator reply lists version elements instead of country elements, so
                    // the service address does not depend on the country.
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(WS_URL_location);
                    req.Method = "GET";
                    string sourceCode = new StreamReader(req.GetResponse().GetResponseStream()).ReadToEnd();

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(sourceCode);
                    String filename = CommDef._GREG_WS_URL;
                    xmlDoc.Save(filename);

                    // Only the version element whose id attribute equals the literal below is
                    // used, and its url attribute becomes WS_URL.
                    XmlNodeList list = xmlDoc.GetElementsByTagName("version");
                    string getWSUrl = "";
                    foreach (XmlElement xmlElement in list)
                    {
                        if ("6.0.0.0" == xmlElement.GetAttribute("id"))
                        {
                            getWSUrl = xmlElement.GetAttribute("url");
                            break;
                        }
                    }
                    if (getWSUrl != "")
                        WS_URL = getWSUrl;
                }
                catch (Exception)
                { }
            }
            

            // Only the exact string "V2" selects the two branches below. Any other value, null
            // included, goes to the RegisterEmailOOBE call at the end.
            string gregv = CheckEnvironment.Instance.getGregVersion();

            if ("V2".Equals(gregv))
            {
                // Removing spaces lets a two-word brand equal its joined lowercase literal in the
                // exact comparisons below.
                var brandName = CheckEnvironment.Instance.CheckBrand().Replace(" ",string.Empty);
                // With the flag set, an Alririo-branded machine returns success without uploading
                // anything. The caller then writes its "no need to send" marker.
                if (brandName.ToLowerInvariant().Contains("alririo") && isCheckV3Flag)
                {
                    return true;
                }
                else if(isCheckV3Flag)
                {
                    // Posts one multipart body with three parts: the user data file, the session
                    // key file and a JSON part filled in from the template.
                    try
                    {
                        #region V3 usage sample first

                        // Each placeholder ending in _r is filled by a plain string Replace. A
                        // placeholder that no branch fills keeps its literal text; for example,
                        // appid_r stays as is on a model that is neither NB nor DT.
                        String JSONDATA = "{" +
                            "  \"oobe\": {" +
                            " \"brand\": \"brand_r\"," +
                            " \"appId\": \"appid_r\"," +
                            " \"countryCode\": \"countrycode_r\"," +
                            " \"languageCode\": \"languagecode_r\"," +
                            " \"os\": \"oscode_r\"" +
                            "   }," +
                            "  \"regProduct\": {" +
                            " \"serialNumber\": \"serialnumber_r\"," +
                            " \"firstBootDate\": \"firstbootdate_r\"," +
                            " \"usage\": \"Consumer\"" +
                            "  }" +
                            "    }";


                        // The suffix is appended with no separator, so the base URL from the
                        // locator XML needs its own trailing slash.
                        String url = WS_URL + "api/oobe/create";
                        var userDataPath = CommDef._OOBE_Userdata_InProgramData;
                        var sessionKeyPath = CommDef._OOBE_SessionKey_InProgramData;
                        // The boundary is the dash prefix followed by DateTime.Now.Ticks in
                        // lowercase hex, so calls made at different ticks use different
                        // boundaries.
                        var boundary = "---------------------------" + (DateTime.Now.Ticks.ToString("x"));
                        
                        //find brand
                        var brandInput = string.Empty;
                        // These are exact matches against the lowercased brand with spaces
                        // removed. Any other brand leaves brandInput empty, and an empty brand is
                        // sent.
                        if (brandName.ToLower().Equals("alririo"))
                        {
                            brandInput = "Alririo";
                        }
                        else if (brandName.ToLower().Equals("calmelixbell"))
                        {
                            brandInput = "Calmelix Bell";
                        }
                        else if (brandName.ToLower().Equals("gateway"))
                        {
                            brandInput = "Gateway";
                        }
                        JSONDATA = JSONDATA.Replace("brand_r", brandInput);
                        
                        // Only the NB and DT model types set an app id.
                        var enumProductType = CheckEnvironment.Instance.CheckModelType();
                        if (enumProductType == Alririo.CareCenter.Plugin.ACCPlugin.ModelType.NB)
                        {
                            JSONDATA = JSONDATA.Replace("appid_r", "<NB_APP_ID>");
                        }
                        else if (enumProductType == Alririo.CareCenter.Plugin.ACCPlugin.ModelType.DT)
                        {
                        JSONDATA = JSONDATA.Replace("appid_r", "<DT_APP_ID>");
                        }
                        JSONDATA = JSONDATA.Replace("countrycode_r", Tools.GetCountry());
                        JSONDATA = JSONDATA.Replace("languagecode_r", Tools.GetLanguage());
                        JSONDATA = JSONDATA.Replace("oscode_r", Tools.GetOS());
                        JSONDATA = JSONDATA.Replace("serialnumber_r", Tools.getSN());
                        var recordDate = string.Empty;
                        // The first boot date is the creation date of the timestamp file, which
                        // InitialOOBEData creates only when it is absent; without that file
                        // today's date is used. For example, a file created on the first run keeps
                        // giving that same day on every later retry.
                        var recordDateFile = CommDef._OOBE_Timestamp_InProgramData;
                        DateTime now;
                        if (File.Exists(recordDateFile))
                        {
                            System.IO.FileInfo df = new System.IO.FileInfo(recordDateFile);
                            now = df.CreationTime;
                            recordDate = now.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            now = System.DateTime.Now;
                            recordDate = now.ToString("yyyy-MM-dd");
                        }
                        JSONDATA = JSONDATA.Replace("firstbootdate_r", recordDate);
                        // The filled JSON is appended to the log before the request is made, so
                        // each attempt adds one entry.
                        File.AppendAllText(CommDef._OOBE_Log_InProgramData,"JSONDATA Input:\r\n" + JSONDATA +"\r\n");
                        HttpWebRequest webRequest = (HttpWebRequest) HttpWebRequest.Create(url);
                        webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                        webRequest.Method = "POST";
                        // Each part starts with CRLF, two dashes and the boundary. The two file
                        // parts carry base64 text and the JSON part is written raw. StreamWriter
                        // encodes all of it as UTF-8.
                        using (var sw = new StreamWriter(webRequest.GetRequestStream()))
                        {
                                sw.Write("\r\n--" + boundary + "\r\n");
                                sw.Write("Content-Disposition: form-data; " + "name=\"userData\"; " + "filename=\"" + Path.GetFileName(userDataPath) + "\"\r\n");
                                sw.Write("Content-Transfer-Encoding: base64\r\n");
                                sw.Write("Content-Type: application/octet-stream" + "\r\n\r\n");
                                // ReadAllBytes throws if the file is missing. The exception leaves
                                // the using block and reaches the outer catch, which returns
                                // false.
                                byte[] bytes = File.ReadAllBytes(userDataPath);
                                sw.Write(Convert.ToBase64String(bytes));

                                sw.Write("\r\n--" + boundary + "\r\n");
                                sw.Write("Content-Disposition: form-data; " + "name=\"sessionKey\"; " + "filename=\"" + Path.GetFileName(sessionKeyPath) + "\"\r\n");
                                sw.Write("Content-Transfer-Encoding: base64\r\n");
                                sw.Write("Content-Type: application/octet-stream" + "\r\n\r\n");
                                bytes = File.ReadAllBytes(sessionKeyPath);
                                sw.Write(Convert.ToBase64String(bytes));

                                sw.Write("\r\n--" + boundary + "\r\n");
                                sw.Write("Content-Disposition: form-data; " + "name=\"oobeUser\"" + "\r\n");
                                sw.Write("Content-Type: application/json" + "\r\n\r\n");
                                sw.Write(JSONDATA);

                            
                            // The closing boundary ends the body. The stream writer is closed
                            // before the response is read, as the buffered body is sent only then.
                            sw.Write("\r\n--" + boundary + "--\r\n");
                            sw.Close();
                            try
                            {
                                //get json type of result.
                                var jsonObject = Windows.Data.Json.JsonObject.Parse(new StreamReader(webRequest.GetResponse().GetResponseStream()).ReadToEnd());
                                File.AppendAllText(CommDef._OOBE_Log_InProgramData, "Response:\r\n" + jsonObject.ToString());
                                if (jsonObject["Result"] != null)
                                {
                                    // ToString of a JSON string value includes its quotes, which
                                    // is why the comparison is against a quoted OK. Only then is
                                    // the V3 success marker created, with its handle disposed at
                                    // once.
                                    if (jsonObject["Result"].ToString().Equals("\"OK\""))
                                    {
                                        using (File.Create(CommDef._OOBE_V3_SuccessFile))
                                        { }
                                        return true;
                                    }
                                    else
                                    { return false; }
                                }
                                else
                                { return false; }
                            }
                            catch (Exception ewe)
                            { return false; }
                        }

                        #endregion
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    // Without the flag, the V2 path sends the same files through the SOAP client's
                    // RegisterEmailOOBEV2 operation.
                    try
                    {


                        WS_UAT_GREGV2.RegisterEmailOOBEV2 ws = new WS_UAT_GREGV2.RegisterEmailOOBEV2();

                        ws.registration = new WS_UAT_GREGV2.RegistrationOOBE();

                        String recordDate = "";
                        String recordDateFile = CommDef._OOBE_Timestamp_InProgramData;
                        DateTime now;

                        // The first boot date follows the same timestamp-file rule as the JSON
                        // branch.
                        if (File.Exists(recordDateFile))
                        {
                            System.IO.FileInfo df = new System.IO.FileInfo(recordDateFile);
                            now = df.CreationTime;
                            recordDate = now.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            now = System.DateTime.Now;
                            recordDate = now.ToString("yyyy-MM-dd");
                        }

                        // The user data and session key files are required; if either is missing,
                        // the read throws into the catch and the method returns false. The user
                        // choices file is optional, and without it CheckBox stays unset.
                        byte[] userData = File.ReadAllBytes(CommDef._OOBE_Userdata_InProgramData);
                        ws.registration.UserData = userData;
                        if (File.Exists(CommDef._OOBE_Userchoices_InProgramData))
                        {
                            byte[] userChoice = File.ReadAllBytes(CommDef._OOBE_Userchoices_InProgramData);
                            ws.registration.CheckBox = userChoice;
                        }


                        byte[] sessionKey = File.ReadAllBytes(CommDef._OOBE_SessionKey_InProgramData);
                        ws.registration.SessioKey = sessionKey;
                        String brand = Tools.GetBrand();
                        // Alririo is the default. Matching uses a substring and the "calmelix
                        // bell" test needs the space, unlike the JSON branch, which strips spaces.
                        ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Alririo;
                        if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("alririo"))
                            ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Alririo;
                        else if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("gateway"))
                            ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Gateway;
                        else if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("calmelix bell"))
                            ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Pb;

                        ws.registration.CountryCode = Tools.GetCountry();
                        String languageCode = Tools.GetLanguage();
                        ws.registration.LanguageCode = languageCode;

                        ws.registration.FirstBootDate = recordDate;
                        Version ainfo = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                        String currentReg_Client = CheckEnvironment.Instance.GetAppVersion();

                        ws.registration.Client = currentReg_Client;

                        // When the serial file exists, the serial number comes from its root/SN
                        // element, and a missing element or bad file gives an empty string.
                        // Otherwise it comes from the WMI IdentifyingNumber of
                        // Win32_ComputerSystemProduct.
                        var productSNFile = CommDef._SerialNumberFile;
                        var isExistSNFile = File.Exists(productSNFile);
                        var productSN = "";
                        if (isExistSNFile)
                        {
                            try
                            {
                                productSN = XDocument.Load(productSNFile, LoadOptions.None).Element("root").Element("SN").Value;
                            }
                            catch (Exception ewe)
                            {
                                productSN = "";
                            }
                        }
                        else
                        {
                            try
                            {
                                ManagementObjectSearcher mos =
                                       new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");

                                // If WMI returns several instances, each non-null value overwrites
                                // the one before, so the last one wins. Any WMI failure gives an
                                // empty string.
                                foreach (ManagementObject mo in mos.Get())
                                {
                                    try
                                    {
                                        if (mo.GetPropertyValue("IdentifyingNumber") != null)
                                        {
                                            productSN = mo["IdentifyingNumber"].ToString();
                                        }
                                    } catch { }
                                    productSN = productSN == null ? "" : productSN;
                                }
                            }
                            catch (Exception ewe)
                            {
                                productSN = "";
                            }
                        }

                        ws.registration.ProductId = productSN;

                        // Quotas are raised to their maximum so a large reply is not rejected.
                        // Transport security requires WS_URL to be an https address.
                        BasicHttpBinding binding = new BasicHttpBinding();

                        binding.MaxBufferSize = int.MaxValue;
                        binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
                        binding.MaxReceivedMessageSize = int.MaxValue;
                        binding.AllowCookies = true;
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        // An empty or malformed WS_URL makes EndpointAddress throw, and the catch
                        // then returns false.
                        EndpointAddress _endpoint = new EndpointAddress(WS_URL);

                        WS_UAT_GREGV2.WebServiceCustomerRegistrationTypeClient ws_client = new WS_UAT_GREGV2.WebServiceCustomerRegistrationTypeClient(binding, _endpoint);

                        var response = ws_client.RegisterEmailOOBEV2(ws);

                        String url = !String.IsNullOrEmpty(response.RegisterEmailOOBEResult.Url) ? response.RegisterEmailOOBEResult.Url : "";
                        String description = !String.IsNullOrEmpty(response.RegisterEmailOOBEResult.Description) ? response.RegisterEmailOOBEResult.Description : "";
                        String str2 = ("======== Message =======" + System.Environment.NewLine);
                        str2 = str2 + "Valid : " + response.RegisterEmailOOBEResult.Valid.ToString() + System.Environment.NewLine;

                        str2 += "Code : " + response.RegisterEmailOOBEResult.Code + System.Environment.NewLine;
                        str2 += "Url : " + url + System.Environment.NewLine;
                        str2 += "Description : " + description + System.Environment.NewLine;

                        // A Code of 0 is the only success. A null RegisterEmailOOBEResult would
                        // already have thrown on the Url read above, and that also returns false.
                        if (response.RegisterEmailOOBEResult.Code == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    catch (System.Exception ewe)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Any version other than V2 calls the RegisterEmailOOBE operation. Its fields are
                // filled exactly as in the V2 SOAP branch.
                try
                {


                    WS_UAT_GREGV2.RegisterEmailOOBE ws = new WS_UAT_GREGV2.RegisterEmailOOBE();

                    ws.registration = new WS_UAT_GREGV2.RegistrationOOBE();

                    String recordDate = "";
                    String recordDateFile = CommDef._OOBE_Timestamp_InProgramData;
                    DateTime now;

                    if (File.Exists(recordDateFile))
                    {
                        System.IO.FileInfo df = new System.IO.FileInfo(recordDateFile);
                        now = df.CreationTime;
                        recordDate = now.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        now = System.DateTime.Now;
                        recordDate = now.ToString("yyyy-MM-dd");
                    }

                    // As above, a missing user data or session key file throws into the catch,
                    // while the user choices file is optional.
                    byte[] userData = File.ReadAllBytes(CommDef._OOBE_Userdata_InProgramData);
                    ws.registration.UserData = userData;
                    if (File.Exists(CommDef._OOBE_Userchoices_InProgramData))
                    {
                        byte[] userChoice = File.ReadAllBytes(CommDef._OOBE_Userchoices_InProgramData);
                        ws.registration.CheckBox = userChoice;
                    }


                    byte[] sessionKey = File.ReadAllBytes(CommDef._OOBE_SessionKey_InProgramData);
                    ws.registration.SessioKey = sessionKey;
                    String brand = Tools.GetBrand();
                    // Defaults to the first brand and replaces it on a substring match. Here the
                    // two-word brand is matched with its space, because this branch does not strip
                    // spaces.
                    ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Alririo;
                    if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("alririo"))
                        ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Alririo;
                    else if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("gateway"))
                        ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Gateway;
                    else if (brand.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("calmelix bell"))
                        ws.registration.Brand = WS_UAT_GREGV2.BrandEnum.Pb;

                    ws.registration.CountryCode = Tools.GetCountry();
                    String languageCode = Tools.GetLanguage();
                    ws.registration.LanguageCode = languageCode;

                    ws.registration.FirstBootDate = recordDate;
                    Version ainfo = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                    String currentReg_Client = CheckEnvironment.Instance.GetAppVersion();

                    ws.registration.Client = currentReg_Client;

                    // Same serial number rule as above: the SN element of the serial file,
                    // otherwise WMI, otherwise an empty string.
                    var productSNFile = CommDef._SerialNumberFile;
                    var isExistSNFile = File.Exists(productSNFile);
                    var productSN = "";
                    if (isExistSNFile)
                    {
                        try
                        {
                            productSN = XDocument.Load(productSNFile, LoadOptions.None).Element("root").Element("SN").Value;
                        }
                        catch (Exception ewe)
                        {
                            productSN = "";
                        }
                    }
                    else
                    {
                        try
                        {
                            ManagementObjectSearcher mos =
                                   new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");

                            foreach (ManagementObject mo in mos.Get())
                            {
                                try
                                {
                                    if (mo.GetPropertyValue("IdentifyingNumber") != null)
                                    {
                                        productSN = mo["IdentifyingNumber"].ToString();
                                    }
                                } catch { }
                                productSN = productSN == null ? "" : productSN;
                            }
                        }
                        catch (Exception ewe)
                        {
                            productSN = "";
                        }
                    }

                    ws.registration.ProductId = productSN;

                    // Same binding settings as the V2 SOAP branch, so WS_URL must again be an
                    // https address.
                    BasicHttpBinding binding = new BasicHttpBinding();

                    binding.MaxBufferSize = int.MaxValue;
                    binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
                    binding.MaxReceivedMessageSize = int.MaxValue;
                    binding.AllowCookies = true;
                    binding.Security.Mode = BasicHttpSecurityMode.Transport;
                    EndpointAddress _endpoint = new EndpointAddress(WS_URL);

                    WS_UAT_GREGV2.WebServiceCustomerRegistrationTypeClient ws_client = new WS_UAT_GREGV2.WebServiceCustomerRegistrationTypeClient(binding, _endpoint);

                    var response = ws_client.RegisterEmailOOBE(ws);

                    String url = !String.IsNullOrEmpty(response.RegisterEmailOOBEResult.Url) ? response.RegisterEmailOOBEResult.Url : "";
                    String description = !String.IsNullOrEmpty(response.RegisterEmailOOBEResult.Description) ? response.RegisterEmailOOBEResult.Description : "";
                    String str2 = ("======== Message =======" + System.Environment.NewLine);
                    str2 = str2 + "Valid : " + response.RegisterEmailOOBEResult.Valid.ToString() + System.Environment.NewLine;

                    str2 += "Code : " + response.RegisterEmailOOBEResult.Code + System.Environment.NewLine;
                    str2 += "Url : " + url + System.Environment.NewLine;
                    str2 += "Description : " + description + System.Environment.NewLine;

                    // As in the V2 branch, only a Code of 0 counts as success.
                    if (response.RegisterEmailOOBEResult.Code == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                catch (System.Exception ewe)
                {
                    return false;
                }
            }

        }
    }

    /// <summary>
    /// Plugin that adds the two monitors to the _MonitorSelector it inherits from IMPlugin.
    /// </summary>
    public class MonitorPlugin : IMPlugin
    {


        /// <summary>
        /// These names are the monitors' names. MonitorSendOOBE and MonitorRemindRegister pass the
        /// same literals to UpdateMonitorStatusStatus, so the values must stay equal.
        /// </summary>
        private readonly string PluginName_MonitorOOBE = "PluginName_MonitorOOBE";
        private readonly string PluginName_MonitorRemindRegister = "PluginName_MonitorRemindRegister";

        /// <summary>
        /// Each monitor field stays null until InitMonitorObjects creates it, which keeps a
        /// repeated call from adding the same monitor twice.
        /// </summary>
        private MonitorSendOOBE _MOOBE = null;

        private MonitorRemindRegister _MRemindReg = null;

        public MonitorPlugin()
        {
            this.SetPluginType(Monitor_daNetLib4.MonitorEnums.Plugins.ACCSupportMonitor);
        }

        /// <summary>
        /// Returns false when the lowercased brand contains the tested substring, and true for
        /// every other brand.
        /// </summary>
        public override bool FilterMonitor()
        {
            if (CheckEnvironment.Instance.CheckBrand().ToLowerInvariant().Contains("founder"))
            {
                return false;
            }

            return true;
        }

        public override void InitMonitorObjects()
        {
            // The OOBE monitor is added only for commercial models, or for consumer models on
            // Windows 8.1. The reminder monitor is added on every machine.
            if ((CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Contains("commercial")) || ((CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Contains("consumer")) && (Alririo.CareCenter.ACCUtilities.OSVersion.Instance.GetOSVersion() == OSVersionEnum.Windows81)))
            {
                if (_MOOBE == null)
                {
                   _MOOBE = new MonitorSendOOBE();
                    _MOOBE._monitorName = PluginName_MonitorOOBE;
                    _MOOBE._monitorStatus = Monitor_daNetLib4.MonitorEnums.MonitorStatus.INITIAL_SELECTED;
                    _MonitorSelector.AddMonitorObj(_MOOBE);
                }

            }
            if (_MRemindReg == null)
            {
                _MRemindReg = new MonitorRemindRegister();
                _MRemindReg._monitorName = PluginName_MonitorRemindRegister;
                _MRemindReg._monitorStatus = Monitor_daNetLib4.MonitorEnums.MonitorStatus.INITIAL_SELECTED;
                // These are defaults for the values MonitorRemindRegister reads, both stored as
                // DWORDs: ShouldRemind 1 keeps the reminder active, and RebootCount starts at 0.
                _MRemindReg.AddDefaultValue("ShouldRemind", 1, Monitor_daNetLib4.MonitorEnums.RegistryValueType.DWORD);
                _MRemindReg.AddDefaultValue("RebootCount", 0, Monitor_daNetLib4.MonitorEnums.RegistryValueType.DWORD);
                _MonitorSelector.AddMonitorObj(_MRemindReg);
            }
        }


    }

}

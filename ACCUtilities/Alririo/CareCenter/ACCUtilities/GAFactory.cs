/*
 * Builds and sends usage-analytics hits to Google Analytics. CreateGAClient reads the machine's
 * model type to choose an app name and stores it in a static field. It then asks
 * CreatePropertyClient for a property client that picks one random website/trace-ID pair for that
 * app and key. It returns a GA client subclass seeded with that pair. Callers then call one of the
 * SendData overloads. Each fills a GAData record and passes it to SendRequest, which builds a
 * __utm.gif query string with cookie-style fields and fires an asynchronous GET whose response is
 * only closed. The app name, the last key used and the first-launch flag are static, so every
 * client shares them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Factory and container for the analytics client types. The nested GA clients send data and
    /// the nested property clients choose the destination, and both share the static state declared
    /// here.
    /// </summary>
    public class GAFactory
    {
        /// <summary>
        /// Shared by every nested client through GAFactory.t. SendData takes the userDefine text
        /// and the first-launch answer from it, and SendRequest takes the cookie prefix for the
        /// chosen domain from it.
        /// </summary>
        private static Tools t = new Tools();

        #region variables
        /// <summary>
        /// Written on every CreateGAClient call and read by SendData at send time, not at creation.
        /// A client made earlier therefore reports under whichever app name the most recent
        /// CreateGAClient call set.
        /// </summary>
        public static GADefine.AppName _appName;
        /// <summary>
        /// Overwritten by CreateGAClient and again by each SendData call with the sending client's
        /// getKey() value. It holds the key of whichever client acted last, across all instances.
        /// </summary>
        public static GADefine.KeyName _keyName;
        /// <summary>
        /// Static, so the first-launch check happens at most once per process. The first call of
        /// the three-argument SendData clears it whether or not CheckFirstLaunch returned true.
        /// </summary>
        public static bool _bNeedToCheckFirstLaunch = true;
        #endregion variables

        #region constructors

        /// <summary>
        /// Holds no state. Everything a client needs comes from the static fields and from
        /// CreateGAClient.
        /// </summary>
        public GAFactory()
        {
        }

        #endregion constructors

        #region GAClient

        /// <summary>
        /// Returns a client for KeyName with its destination property already applied, or null for
        /// a key outside the sixteen handled cases. Calling it also resets the shared static
        /// _appName and _keyName.
        /// </summary>
        public IGA CreateGAClient(GADefine.KeyName KeyName)
        {
            // The value is lower-cased and trimmed before comparison, so " Commercial " selects
            // ControlCenter. Any other value, including an empty one, falls through to CareCenter.
            string ModelType = CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Trim();
            if ("commercial" == ModelType)
            {
                _appName = GADefine.AppName.ControlCenter;
            }
            else
            {
                _appName = GADefine.AppName.CareCenter;
            }

            _keyName = KeyName;

            //Create GA
            IGA retU = null;

            //Get Property
            GAFactory.IProperty pU = CreatePropertyClient(_appName, _keyName);

            switch (KeyName)
            {
                case GADefine.KeyName.MainUI:
                    retU = new GAClientMainUI();
                    // GetProperty returns a new single-entry dictionary holding the randomly
                    // chosen website and trace ID, and the client keeps it for every later
                    // SendRequest.
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Tab:
                    retU = new GAClientTab();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.My_System:
                    retU = new GAClientMy_System();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Health_Monitor:
                    retU = new GAClientHealth_Monitor();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Tune_up:
                    retU = new GAClientTuneup();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Recovery_Management:
                    retU = new GAClientRecovery_Management();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Software_Assembler:
                    retU = new GAClientSoftware_Assembler();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.AOM_Agent:
                    retU = new GAClientAOM_Agent();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Update:
                    retU = new GAClientUpdate();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Control_Panel:
                    retU = new GAClientControl_Panel();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Support:
                    retU = new GAClientSupport();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Checkup:
                    retU = new GAClientCheckup();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Notification:
                    retU = new GAClientNotification();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Setting:
                    retU = new GAClientSetting();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Information:
                    retU = new GAClientInformation();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                case GADefine.KeyName.Monitor:
                    retU = new GAClientMonitor();
                    retU.UpdateProperty(pU.GetProperty());
                    break;
                // For an unmatched key, CreatePropertyClient has also returned null. No case body
                // runs, so the null pU is never dereferenced and the method simply returns null.
                default:
                    //If claim a wrong KeyName, there will not create a instance and return null
                    break;
            }

            return retU;
        }

        /// <summary>
        /// Maps an app name and key to a concrete property client and calls SetProperty so its
        /// random choice is made before anyone calls GetProperty. Returns null for a key outside
        /// the listed cases.
        /// </summary>
        public IProperty CreatePropertyClient(GADefine.AppName AppName, GADefine.KeyName KeyName)
        {
            //Create Property
            IProperty retP = null;

            // Only ControlCenter uses the ACtC classes. Every other AppName value, CareCenter
            // included, goes to the ACC branch.
            if (GADefine.AppName.ControlCenter == AppName)
            {
                switch (KeyName)
                {
                    case GADefine.KeyName.MainUI:
                        retP = new PropertyClient_ACtC_MainUI();
                        // SetProperty picks the pair. Without this call GetProperty would return
                        // the initial empty Website and TraceID values.
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Tab:
                        retP = new PropertyClient_ACtC_Tab();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.My_System:
                        retP = new PropertyClient_ACtC_My_System();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Health_Monitor:
                        retP = new PropertyClient_ACtC_Health_Monitor();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Tune_up:
                        retP = new PropertyClient_ACtC_Tuneup();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Recovery_Management:
                        retP = new PropertyClient_ACtC_Recovery_Management();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Software_Assembler:
                        retP = new PropertyClient_ACtC_Software_Assembler();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.AOM_Agent:
                        retP = new PropertyClient_ACtC_AOM_Agent();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Update:
                        retP = new PropertyClient_ACtC_Update();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Control_Panel:
                        retP = new PropertyClient_ACtC_Control_Panel();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Support:
                        retP = new PropertyClient_ACtC_Support();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Checkup:
                        retP = new PropertyClient_ACtC_Checkup();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Notification:
                        retP = new PropertyClient_ACtC_Notification();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Setting:
                        retP = new PropertyClient_ACtC_Setting();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Information:
                        retP = new PropertyClient_ACtC_Information();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Monitor:
                        retP = new PropertyClient_ACtC_Monitor();
                        retP.SetProperty();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Same sixteen keys as the ControlCenter switch, mapped to the ACC property
                // classes.
                switch (KeyName)
                {
                    case GADefine.KeyName.MainUI:
                        retP = new PropertyClient_ACC_MainUI();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Tab:
                        retP = new PropertyClient_ACC_Tab();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.My_System:
                        retP = new PropertyClient_ACC_My_System();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Health_Monitor:
                        retP = new PropertyClient_ACC_Health_Monitor();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Tune_up:
                        retP = new PropertyClient_ACC_Tuneup();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Recovery_Management:
                        retP = new PropertyClient_ACC_Recovery_Management();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Software_Assembler:
                        retP = new PropertyClient_ACC_Software_Assembler();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.AOM_Agent:
                        retP = new PropertyClient_ACC_AOM_Agent();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Update:
                        retP = new PropertyClient_ACC_Update();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Control_Panel:
                        retP = new PropertyClient_ACC_Control_Panel();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Support:
                        retP = new PropertyClient_ACC_Support();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Checkup:
                        retP = new PropertyClient_ACC_Checkup();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Notification:
                        retP = new PropertyClient_ACC_Notification();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Setting:
                        retP = new PropertyClient_ACC_Setting();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Information:
                        retP = new PropertyClient_ACC_Information();
                        retP.SetProperty();
                        break;
                    case GADefine.KeyName.Monitor:
                        retP = new PropertyClient_ACC_Monitor();
                        retP.SetProperty();
                        break;
                    default:
                        break;
                }
            }

            return retP;
        }

        #region GAClientGeneral

        /// <summary>
        /// Base GA client holding the whole sending logic. Subclasses change only getKey, which
        /// sets the keyName used by the two- and three-argument SendData overloads.
        /// </summary>
        public class GAClientGeneral : IGA
        {
            #region variables
            /// <summary>
            /// Starts empty and is replaced by UpdateProperty. If it is still empty at send time,
            /// the ElementAt(0) read in SendRequest throws, the outer catch writes the exception to
            /// the console, and nothing is sent.
            /// </summary>
            private Dictionary<string, string> property = new Dictionary<string, string>();
            #endregion variables

            #region methods

            /// <summary>
            /// Stores the caller's dictionary reference as is. Later changes the caller makes to
            /// that dictionary affect where this client sends.
            /// </summary>
            public virtual void UpdateProperty(Dictionary<string, string> p)
            {
                property = p;
            }

            /// <summary>
            /// The base class reports as Support. Each derived class overrides this with its own
            /// key.
            /// </summary>
            public virtual GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Support;
            }

            /// <summary>
            /// Sends under the MainUI key no matter which subclass is calling. userDefine comes
            /// from t.UserInfoHandle(). It always returns true, because SendRequest neither reports
            /// failure nor waits for the response.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName actionName, GADefine.ActionValue actionValue, bool isMainUI)
            {
                string dataString = GAFactory.t.UserInfoHandle();

                // Records the calling subclass's key in the shared static, even though gaData
                // below is given MainUI.
                GAFactory._keyName = getKey();
                GAData gaData = new GAData();
                gaData.appName = GAFactory._appName;
                gaData.keyName = GADefine.KeyName.MainUI;
                gaData.actionName = actionName;
                gaData.actionValue = actionValue;
                gaData.userDefine = dataString;

                // Runs on only the first call of this overload in the process. If CheckFirstLaunch
                // returns true, that single hit's action is swapped for FirstClicked_Plugin, and
                // later calls keep the caller's actionName.
                if (GAFactory._bNeedToCheckFirstLaunch)
                {
                    if(GAFactory.t.CheckFirstLaunch())
                    {
                        gaData.actionName = GADefine.ActionName.FirstClicked_Plugin;
                    }
                    GAFactory._bNeedToCheckFirstLaunch = false;
                }

                SendRequest(gaData);
                return true;
            }

            /// <summary>
            /// Sends under this subclass's key with an empty userDefine. A two-argument call such
            /// as SendData(a, b) binds to this overload rather than the optional-parameter one,
            /// because C# prefers the candidate that needs no default arguments.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName pluginName, GADefine.ActionValue tabName)
            {
                GAFactory._keyName = getKey();
                GAData gaData = new GAData();
                gaData.appName = GAFactory._appName;
                gaData.keyName = getKey();
                gaData.actionName = pluginName;
                gaData.actionValue = tabName;
                // Must not be null. SendRequest calls userDefine.ToString() before its try block,
                // so a null would throw into the caller.
                gaData.userDefine = String.Empty;

                SendRequest(gaData);
                return true;
            }

            /// <summary>
            /// Like the two-argument overload, but carries optional details as userDefine. It only
            /// takes part when the third argument is supplied, as explained on the two-argument
            /// overload.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName tabName, GADefine.ActionValue clickAction, string details = null)
            {
                GAFactory._keyName = getKey();
                GAData gaData = new GAData();
                gaData.appName = GAFactory._appName;
                gaData.keyName = getKey();
                gaData.actionName = tabName;
                gaData.actionValue = clickAction;
                gaData.userDefine = details;

                // Turns a missing details value into an empty string for the same reason:
                // SendRequest dereferences userDefine outside its try block.
                if (gaData.userDefine == null)
                {
                    gaData.userDefine = String.Empty;
                }
                SendRequest(gaData);
                return true;
            }

            /// <summary>
            /// Builds the tracking URL from gaData and the stored property and starts the request
            /// without waiting. No network, a bad property or a request failure only produce a log
            /// or console line, and the method returns normally. The two "Starts"/"Ends" log lines
            /// bracket every call.
            /// </summary>
            public virtual void SendRequest(GAFactory.GAData gaData)
            {
                LogDebug.Log.i("[GAFactory] SendRequest Starts. ActionName: " + gaData.actionName);
                String domainName = String.Empty;
                String traceID = String.Empty;
                // Both initial values are overwritten before use: utmv by the hash of the domain
                // and utmul by the current culture name.
                String utmv = "84097795";
                String utmul = CultureInfo.CurrentUICulture.ToString().ToLower();

                // These conversions and the KeyIndex_mapping lookup run before the try block, so
                // any exception they raise reaches the SendData caller instead of being swallowed.
                String keyName = gaData.keyName.ToString();
                String keyIndex = GADefine.KeyIndex_mapping[keyName];
                String actionName = gaData.actionName.ToString();
                String actionValue = gaData.actionValue.ToString();
                String userDefine = gaData.userDefine.ToString();
                try
                {
                    // With no network the hit is dropped, not queued. Only a debug line is logged.
                    if (!NetWorkStatus.IsNetworkAvailable(0L, false))
                    {
                        LogDebug.Log.d("ACCUtilities::Analytics:Send(): No network.");
                    }
                    else
                    {
                        // Read Property for send data and dynamic change Domain
                        domainName = property.ElementAt(0).Key;
                        // GetProperty always builds a single-entry dictionary, so entry 0 is the
                        // pair chosen by SetProperty.
                        traceID = property.ElementAt(0).Value;

                        // While the UTC clock reads a year and month before the hard-coded cutoff,
                        // the randomly chosen pair is replaced by the fixed test domain and trace
                        // ID. From that point on, the chosen pair is always used.
                        if (DateTime.UtcNow.Year <= 2014)
                        {
                            if (DateTime.UtcNow.Month < 9)
                            {
                                domainName = "www.analytics-test.example";
                                traceID = "UA-ZZZZZZZZ-2";
                            }
                        }

                        //request String
                        StringBuilder analyticsBuilder = new StringBuilder();

                        analyticsBuilder.Append("http://www.google-analytics.com/__utm.gif");

                        //__utmb
                        StringBuilder sbutmb = new StringBuilder();

                        //request string
                        analyticsBuilder.Append("?utmwv=0.0.1");
                        analyticsBuilder.Append("&utms=1");
                        //Random for utmn
                        Random randomUtmn = new Random(Guid.NewGuid().GetHashCode());
                        // A fresh Random seeded from a new Guid's hash is created per hit, giving
                        // a value from 0 to 1999999999 for the hit number.
                        analyticsBuilder.Append("&utmn=" + randomUtmn.Next(0, 2000000000));
                        analyticsBuilder.Append("&utmhn=" + domainName);
                        // Packs key index, action and value into the event parameter. With
                        // keyIndex "3", actionName Click and actionValue Open, this appends
                        // "&utme=8(3!Click)9(3!Open)". None of these three are URL-escaped, so
                        // they rely on the enum names containing only URL-safe characters.
                        analyticsBuilder.Append("&utme=8(" + keyIndex + "!" + actionName + ")9(" + keyIndex + "!" + actionValue + ")");
                        // Replaces the lower-cased UI culture with the current formatting
                        // culture's name. That name is sent as utmul and also used to build the
                        // format provider for the epoch parse below.
                        utmul = CultureInfo.CurrentCulture.ToString();
                        analyticsBuilder.Append("&utmul=" + utmul);
                        analyticsBuilder.Append("&utmr=0");
                        analyticsBuilder.Append("&utmp=/");
                        // The trace ID selected by the property client. It decides which analytics
                        // property receives the hit.
                        analyticsBuilder.Append("&utmac=" + traceID);
                        // The value t.domainhash returns for the domain is used as the prefix of
                        // all three cookie fields (__utma, __utmz, __utmv).
                        utmv = t.domainhash(domainName);
                        //sbutmb
                        sbutmb.Append("&utmcc=__utma=" + utmv);
                        Random randomVisitor = new Random(Guid.NewGuid().GetHashCode());
                        // A second, independent random number completes the visitor part of
                        // __utma. A new value is drawn for every hit.
                        sbutmb.Append("." + randomVisitor.Next(0, 2000000000));

                        IFormatProvider provider = new CultureInfo(utmul);
                        // The fixed pattern and digit-only string make the parse independent of
                        // the provider's culture. The result is midnight at the epoch with an
                        // unspecified Kind, which is then compared by raw ticks.
                        DateTime dt1970 = DateTime.ParseExact("19700101000000", "yyyyMMddHHmmss", provider);
                        // The result is seconds since 1970 in UTC, whatever the machine's time zone.
                        DateTime dtDate = DateTime.UtcNow;
                        TimeSpan tsTemp1 = new TimeSpan(dt1970.Ticks);
                        TimeSpan tsTemp2 = new TimeSpan(dtDate.Ticks);
                        // Duration() makes the span positive even if the clock were set before the
                        // epoch. For example, exactly one day after the epoch, ts.TotalSeconds is
                        // 86400, so each timestamp field below becomes ".86400".
                        TimeSpan ts = tsTemp2.Subtract(tsTemp1).Duration();


                        // The same whole-second timestamp is written three times, followed by a
                        // session count of 1, completing __utma as hash.random.t.t.t.1.
                        sbutmb.Append("." + (int)ts.TotalSeconds);
                        sbutmb.Append("." + (int)ts.TotalSeconds);
                        sbutmb.Append("." + (int)ts.TotalSeconds);
                        sbutmb.Append("." + 1);
                        //__utmz
                        sbutmb.Append(";+__utmz=" + utmv);
                        // __utmz takes the form hash.t.1.1 followed by a fixed direct-traffic
                        // source description, with no referrer or campaign.
                        sbutmb.Append("." + (int)ts.TotalSeconds);
                        sbutmb.Append("." + 1);
                        sbutmb.Append("." + 1);
                        sbutmb.Append(".utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)");
                        //__utmv
                        sbutmb.Append(";+__utmv=" + utmv);
                        // userDefine is the only value escaped, since it is free text. For
                        // example, "a b" is sent as "a%20b" in the __utmv field.
                        sbutmb.Append("." + Uri.EscapeDataString(userDefine));
                        // Closes the cookie string and appends the utmu parameter.
                        sbutmb.Append(";&utmu=q~");

                        // The cookie fields are built separately and appended as one block after
                        // utmac.
                        analyticsBuilder.Append(sbutmb.ToString());

                        // Start Http Connection
                        try
                        {
                            HttpWebRequest webRequest;

                            webRequest = (HttpWebRequest)HttpWebRequest.Create(analyticsBuilder.ToString());
                            // 5000 ms; Timeout is in milliseconds.
                            webRequest.Timeout = 5000;
                            webRequest.Method = "GET";
                            // Fire-and-forget: control returns right away and RespCallback runs
                            // later on a thread-pool thread. The request object travels as the
                            // async state so the callback can finish it.
                            webRequest.BeginGetResponse(new AsyncCallback(RespCallback), webRequest);
                        }
                        catch (Exception exp)
                        {
                            Console.WriteLine(exp);
                        }
                    }
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                }
                LogDebug.Log.i("[GAFactory] SendRequest Ends. ActionName: " + gaData.actionName);
            }

            /// <summary>
            /// Completes the asynchronous GET and closes the response so the connection is
            /// released. The body and status are ignored, and any exception, such as a timeout or
            /// an HTTP error status, ends the callback silently.
            /// </summary>
            private static void RespCallback(IAsyncResult asynchronousResult)
            {
                HttpWebResponse resp = null;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                    resp = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    // The finally runs on both paths. On failure resp is still null and nothing is
                    // closed.
                    if (resp != null)
                    {
                        resp.Close();
                    }
                }
            }
            #endregion methods
        }

        #endregion GAClientGeneral

        #region GAClient-Derived classes

        /// <summary>
        /// The sixteen subclasses below differ only in the key getKey returns. Each matches one
        /// case in CreateGAClient.
        /// </summary>
        public class GAClientMainUI : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.MainUI;
            }
        }
        public class GAClientTab : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Tab;
            }
        }
        public class GAClientMy_System : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.My_System;
            }
        }
        public class GAClientHealth_Monitor : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Health_Monitor;
            }
        }
        public class GAClientTuneup : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Tune_up;
            }
        }
        public class GAClientRecovery_Management : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Recovery_Management;
            }
        }
        public class GAClientSoftware_Assembler : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Software_Assembler;
            }
        }
        public class GAClientAOM_Agent : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.AOM_Agent;
            }
        }
        public class GAClientUpdate : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Update;
            }
        }
        public class GAClientControl_Panel : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Control_Panel;
            }
        }
        public class GAClientSupport : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Support;
            }
        }
        public class GAClientCheckup : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Checkup;
            }
        }
        public class GAClientNotification : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Notification;
            }
        }
        public class GAClientSetting : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Setting;
            }
        }
        public class GAClientInformation : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Information;
            }
        }
        public class GAClientMonitor : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Monitor;
            }
        }
        #endregion GAClient-Derived classes

        #endregion GAClient

        #region PropertyClient

        #region PropertyClientGeneral

        /// <summary>
        /// Base property client. SetProperty draws one website/trace-ID pair at random from
        /// getPropertyDict(), and GetProperty hands it out as a one-entry dictionary. Subclasses
        /// supply only the candidate pairs.
        /// </summary>
        public class PropertyClientGeneral : IProperty
        {
            #region variables
            /// <summary>
            /// Website and TraceID keep their empty initial values until SetProperty finds at least
            /// one candidate pair.
            /// </summary>
            private string Website = string.Empty;
            private string TraceID = string.Empty;
            /// <summary>
            /// Returned by the base getPropertyDict and never filled here, so a client that does
            /// not override it has no candidates.
            /// </summary>
            private Dictionary<string, string> property = new Dictionary<string, string>();
            #endregion variables

            #region methods
            /// <summary>
            /// Subclasses override this to return a new two-entry dictionary on each call. The base
            /// version returns the empty field.
            /// </summary>
            public virtual Dictionary<string, string> getPropertyDict()
            {
                return property;
            }

            /// <summary>
            /// Chooses uniformly among the candidates. With the two-entry dictionaries below,
            /// r.Next(2) yields 0 or 1, so each pair is picked about half the time. With no
            /// candidates nothing changes. It returns true in both cases.
            /// </summary>
            public virtual bool SetProperty()
            {
                Dictionary<string, string> dAnalytics = getPropertyDict();
                Random r = new Random(Guid.NewGuid().GetHashCode());

                int propertySet = 0;
                if (dAnalytics.Count() > 0)
                {
                    // Next(n) returns a value from 0 to n-1, so the index is always in range for
                    // ElementAt.
                    propertySet = r.Next(dAnalytics.Count);
                    Website = dAnalytics.ElementAt(propertySet).Key;
                    TraceID = dAnalytics.ElementAt(propertySet).Value;
                }

                return true;
            }
            #endregion methods

            #region Get Methods
            /// <summary>
            /// Builds a new dictionary on each call, so callers can change it without affecting
            /// this client. It always holds exactly one entry, which SendRequest relies on when it
            /// reads entry 0.
            /// </summary>
            public virtual Dictionary<string, string> GetProperty()
            {
                Dictionary<string, string> dRet = new Dictionary<string, string>();
                dRet[Website] = TraceID;

                return dRet;
            }
            #endregion Get Methods
        }
        #endregion PropertyClientGeneral

        #region PropertyClient-Derived classes

        /// <summary>
        /// ControlCenter property classes. Several keys return identical pairs, so they report to
        /// the same destination: for example, Tuneup and Software_Assembler here, or My_System,
        /// Control_Panel and Checkup.
        /// </summary>
        public class PropertyClient_ACtC_MainUI : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>()
                    {
                        {"www.pro-general-1-1.example", "UA-XXXXXXXX-1"},
                        {"www.pro-general-1-2.example", "UA-XXXXXXXX-2"}
                    };
            }
        }
        public class PropertyClient_ACtC_Tab : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-general-1-1.example", "UA-XXXXXXXX-1"},
                               {"www.pro-general-1-2.example", "UA-XXXXXXXX-2"}
                        };
            }
        }
        public class PropertyClient_ACtC_My_System : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-1-1.example", "UA-XXXXXXXX-3"},
                               {"www.pro-plugin-1-2.example", "UA-XXXXXXXX-4"}
                        };
            }
        }
        public class PropertyClient_ACtC_Health_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-5-1.example", "UA-XXXXXXXX-11"},
                               {"www.pro-plugin-5-2.example", "UA-XXXXXXXX-12"}
                        };
            }
        }
        /// <summary>
        /// Returns the same two pairs as PropertyClient_ACtC_Software_Assembler. Changing one does
        /// not change the other.
        /// </summary>
        public class PropertyClient_ACtC_Tuneup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-3-1.example", "UA-XXXXXXXX-7"},
                               {"www.pro-plugin-3-2.example", "UA-XXXXXXXX-8"}
                        };
            }
        }
        public class PropertyClient_ACtC_Recovery_Management : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-4-1.example", "UA-XXXXXXXX-9"},
                               {"www.pro-plugin-4-2.example", "UA-XXXXXXXX-10"}
                        };
            }
        }
        public class PropertyClient_ACtC_Software_Assembler : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-3-1.example", "UA-XXXXXXXX-7"},
                               {"www.pro-plugin-3-2.example", "UA-XXXXXXXX-8"}
                        };
            }
        }
        public class PropertyClient_ACtC_AOM_Agent : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-2-1.example", "UA-XXXXXXXX-5"},
                               {"www.pro-plugin-2-2.example", "UA-XXXXXXXX-6"}
                        };
            }
        }
        public class PropertyClient_ACtC_Update : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                {
                       {"www.pro-plugin-2-1.example", "UA-XXXXXXXX-5"},
                       {"www.pro-plugin-2-2.example", "UA-XXXXXXXX-6"}
                };
            }
        }
        public class PropertyClient_ACtC_Control_Panel : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-1-1.example", "UA-XXXXXXXX-3"},
                               {"www.pro-plugin-1-2.example", "UA-XXXXXXXX-4"}
                        };
            }
        }
        public class PropertyClient_ACtC_Support : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-4-1.example", "UA-XXXXXXXX-9"},
                               {"www.pro-plugin-4-2.example", "UA-XXXXXXXX-10"}
                        };
            }
        }
        public class PropertyClient_ACtC_Checkup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-1-1.example", "UA-XXXXXXXX-3"},
                               {"www.pro-plugin-1-2.example", "UA-XXXXXXXX-4"}
                        };
            }
        }
        public class PropertyClient_ACtC_Notification : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-5-1.example", "UA-XXXXXXXX-11"},
                               {"www.pro-plugin-5-2.example", "UA-XXXXXXXX-12"}
                        };
            }
        }
        public class PropertyClient_ACtC_Setting : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-5-1.example", "UA-XXXXXXXX-11"},
                               {"www.pro-plugin-5-2.example", "UA-XXXXXXXX-12"}
                        };
            }
        }
        public class PropertyClient_ACtC_Information : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-2-1.example", "UA-XXXXXXXX-5"},
                               {"www.pro-plugin-2-2.example", "UA-XXXXXXXX-6"}
                        };
            }
        }
        public class PropertyClient_ACtC_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.pro-plugin-5-1.example", "UA-XXXXXXXX-11"},
                               {"www.pro-plugin-5-2.example", "UA-XXXXXXXX-12"}
                        };
            }
        }

        /// <summary>
        /// CareCenter property classes, used for every app name other than ControlCenter. They
        /// mirror the ACtC set, but Control_Panel here shares its pairs with AOM_Agent, Update and
        /// Information rather than with My_System.
        /// </summary>
        public class PropertyClient_ACC_MainUI : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                {
                       {"www.home-general-1-1.example", "UA-YYYYYYYY-1"},
                       {"www.home-general-1-2.example", "UA-YYYYYYYY-2"}
                };
            }
        }
        public class PropertyClient_ACC_Tab : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-general-1-1.example", "UA-YYYYYYYY-1"},
                               {"www.home-general-1-2.example", "UA-YYYYYYYY-2"}
                        };
            }
        }
        public class PropertyClient_ACC_My_System : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-1-1.example", "UA-YYYYYYYY-3"},
                               {"www.home-plugin-1-2.example", "UA-YYYYYYYY-4"}
                        };
            }
        }
        public class PropertyClient_ACC_Health_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-5-1.example", "UA-YYYYYYYY-11"},
                               {"www.home-plugin-5-2.example", "UA-YYYYYYYY-12"}
                        };
            }
        }
        public class PropertyClient_ACC_Tuneup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-3-1.example", "UA-YYYYYYYY-7"},
                               {"www.home-plugin-3-2.example", "UA-YYYYYYYY-8"}
                        };
            }
        }
        public class PropertyClient_ACC_Recovery_Management : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-4-1.example", "UA-YYYYYYYY-9"},
                               {"www.home-plugin-4-2.example", "UA-YYYYYYYY-10"}
                        };
            }
        }
        public class PropertyClient_ACC_Software_Assembler : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-3-1.example", "UA-YYYYYYYY-7"},
                               {"www.home-plugin-3-2.example", "UA-YYYYYYYY-8"}
                        };
            }
        }
        public class PropertyClient_ACC_AOM_Agent : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-2-1.example", "UA-YYYYYYYY-5"},
                               {"www.home-plugin-2-2.example", "UA-YYYYYYYY-6"}
                        };
            }
        }
        public class PropertyClient_ACC_Update : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-2-1.example", "UA-YYYYYYYY-5"},
                               {"www.home-plugin-2-2.example", "UA-YYYYYYYY-6"}
                        };
            }
        }
        /// <summary>
        /// Returns the same pairs as the ACC AOM_Agent, Update and Information classes. Its ACtC
        /// counterpart shares with My_System and Checkup instead.
        /// </summary>
        public class PropertyClient_ACC_Control_Panel : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-2-1.example", "UA-YYYYYYYY-5"},
                               {"www.home-plugin-2-2.example", "UA-YYYYYYYY-6"}
                        };
            }
        }
        public class PropertyClient_ACC_Support : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-4-1.example", "UA-YYYYYYYY-9"},
                               {"www.home-plugin-4-2.example", "UA-YYYYYYYY-10"}
                        };
            }
        }
        public class PropertyClient_ACC_Checkup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-1-1.example", "UA-YYYYYYYY-3"},
                               {"www.home-plugin-1-2.example", "UA-YYYYYYYY-4"}
                        };
            }
        }
        public class PropertyClient_ACC_Notification : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-5-1.example", "UA-YYYYYYYY-11"},
                               {"www.home-plugin-5-2.example", "UA-YYYYYYYY-12"}
                        };
            }
        }
        public class PropertyClient_ACC_Setting : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-5-1.example", "UA-YYYYYYYY-11"},
                               {"www.home-plugin-5-2.example", "UA-YYYYYYYY-12"}
                        };
            }
        }
        public class PropertyClient_ACC_Information : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-2-1.example", "UA-YYYYYYYY-5"},
                               {"www.home-plugin-2-2.example", "UA-YYYYYYYY-6"}
                        };
            }
        }
        public class PropertyClient_ACC_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                return new Dictionary<string, string>() 
                        {
                               {"www.home-plugin-5-1.example", "UA-YYYYYYYY-11"},
                               {"www.home-plugin-5-2.example", "UA-YYYYYYYY-12"}
                        };
            }
        }
        #endregion PropertyClient-Derived classes

        #endregion PropertyClient

        #region internal structure

        /// <summary>
        /// One hit's payload, filled by SendData and read by SendRequest. As a struct it is copied
        /// when passed, so SendRequest works on its own copy.
        /// </summary>
        public struct GAData
        {
            public GADefine.AppName appName;
            public GADefine.KeyName keyName;
            public GADefine.ActionName actionName;
            public GADefine.ActionValue actionValue;
            /// <summary>
            /// Must be non-null by the time SendRequest runs. Each SendData overload ensures this.
            /// </summary>
            public string userDefine;
        }
        #endregion internal structure

        #region Interface

        /// <summary>
        /// Client contract returned by CreateGAClient. UpdateProperty must be called before any
        /// SendData, or SendRequest finds no destination and drops the hit.
        /// </summary>
        public interface IGA
        {
            void UpdateProperty(Dictionary<string, string> p);
            bool SendData(GADefine.ActionName actionName, GADefine.ActionValue actionValue, bool isMainUI);
            bool SendData(GADefine.ActionName pluginName, GADefine.ActionValue tabName);
            /// <summary>
            /// A call with only two arguments resolves to the two-argument overload above, so this
            /// member is reached only when details is passed.
            /// </summary>
            bool SendData(GADefine.ActionName tabName, GADefine.ActionValue clickAction, string details = null);
        }

        /// <summary>
        /// Property contract. SetProperty picks the destination and GetProperty returns it.
        /// CreatePropertyClient calls them in that order.
        /// </summary>
        public interface IProperty
        {
            bool SetProperty();
            Dictionary<string, string> GetProperty();
        }

        #endregion Interface
    }
}

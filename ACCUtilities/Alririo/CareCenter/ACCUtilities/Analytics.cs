/*
 * Reports usage events to Google Analytics by requesting the __utm.gif tracking image, with all
 * data carried in the query string. The static constructor picks, once per process, one random
 * host and tracking-ID pair from each of four tables. Send chooses the pair that matches the
 * plugin type and stores it in instance fields. It then builds the page, event and cookie
 * parameters and starts an asynchronous GET, whose completion RespCallback only closes. The
 * cookies carry a hash of the chosen host from domainhash(), which reads the same instance field,
 * so the hash is only right after Send has set the host; errors inside Send are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using LogDebug;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Alririo.CareCenter.ACCUtilities
{
    public class Analytics
    {
        private System.ComponentModel.BackgroundWorker _pBackgroundWorker;

        /// <summary>
        /// Replaced on every Send by the current culture name, which is also used to build the
        /// CultureInfo for parsing the epoch.
        /// </summary>
        private string s_utmul = "zh-tw";
        private static string _ACCServerName = String.Empty;
        private static string _ACCServerID = String.Empty;
        /// <summary>
        /// Candidate host and ID pairs for the default plugin type, from which the static
        /// constructor keeps one for the whole process; the Checkup, Tuneup and Update tables work
        /// the same way.
        /// </summary>
        private static Dictionary<string, string> ACCGAServer = new Dictionary<string, string>
        {
            {"www.main-host1.example","UA-XXXXXXXX-1"},
            {"www.main-host2.example","UA-XXXXXXXX-1"},
            {"www.main-host3.example","UA-XXXXXXXX-1"},
            {"www.main-host4.example","UA-XXXXXXXX-1"},
            {"www.main-host5.example","UA-XXXXXXXX-1"}
        };

        private static string _CheckupServerName = String.Empty;
        private static string _CheckupServerID = String.Empty;
        private static Dictionary<string, string> CheckupGAServer = new Dictionary<string, string>
        {
            {"www.checkup-host1.example","UA-XXXXXXXX-1"},
            {"www.checkup-host2.example","UA-XXXXXXXX-1"},
            {"www.checkup-host3.example","UA-XXXXXXXX-1"},
            {"www.checkup-host4.example","UA-XXXXXXXX-1"},
            {"www.checkup-host5.example","UA-XXXXXXXX-1"}
        };

        private static string _TuneupServerName = String.Empty;
        private static string _TuneupServerID = String.Empty;
        private static Dictionary<string, string> TuneupGAServer = new Dictionary<string, string>
        {
            {"www.tuneup-host1.example","UA-XXXXXXXX-1"},
            {"www.tuneup-host2.example","UA-XXXXXXXX-1"},
            {"www.tuneup-host3.example","UA-XXXXXXXX-1"},
            {"www.tuneup-host4.example","UA-XXXXXXXX-1"},
            {"www.tuneup-host5.example","UA-XXXXXXXX-1"}
        };

        private static string _UpdateServerName = String.Empty;
        private static string _UpdateServerID = String.Empty;
        private static Dictionary<string, string> UpdateGAServer = new Dictionary<string, string>
        {
            {"www.update-host1.example","UA-XXXXXXXX-1"},
            {"www.update-host2.example","UA-XXXXXXXX-1"},
            {"www.update-host3.example","UA-XXXXXXXX-1"}, 
            {"www.update-host4.example","UA-XXXXXXXX-1"}, 
            {"www.update-host5.example","UA-XXXXXXXX-1"}
        };

        /// <summary>
        /// Runs once, before the class is first used. Seeding Random from a new GUID's hash keeps
        /// processes started in the same instant from making the same choice, as a clock-based seed
        /// could. A table left empty keeps its name and ID at String.Empty.
        /// </summary>
        static Analytics()
        {
            Random r = new Random(Guid.NewGuid().GetHashCode());
            int randomNum = 0;
            //ACC
            if (ACCGAServer.Count() > 0)
            {
                // Uniform index in [0, Count): with five entries, r.Next(5) gives 0 to 4, and
                // ElementAt takes that entry's host and ID together so they always match.
                randomNum = r.Next(ACCGAServer.Count);
                _ACCServerName = ACCGAServer.ElementAt(randomNum).Key;
                _ACCServerID = ACCGAServer.ElementAt(randomNum).Value;
            }
            //Checkup
            if (CheckupGAServer.Count > 0)
            {
                randomNum = r.Next(CheckupGAServer.Count);
                _CheckupServerName = CheckupGAServer.ElementAt(randomNum).Key;
                _CheckupServerID = CheckupGAServer.ElementAt(randomNum).Value;
            }
            //Tuneup
            if (TuneupGAServer.Count > 0)
            {
                randomNum = r.Next(TuneupGAServer.Count);
                _TuneupServerName = TuneupGAServer.ElementAt(randomNum).Key;
                _TuneupServerID = TuneupGAServer.ElementAt(randomNum).Value;
            }
            //Update
            if (UpdateGAServer.Count > 0)
            {
                randomNum = r.Next(UpdateGAServer.Count);
                _UpdateServerName = UpdateGAServer.ElementAt(randomNum).Key;
                _UpdateServerID = UpdateGAServer.ElementAt(randomNum).Value;
            }
        }
        /// <summary>
        /// Fixed tracking parameters: tracking version, hit count, referrer, page path, and the
        /// session and source counts written into the cookies.
        /// </summary>
        private const string s_utmwv = "5.2.9";
        private const string s_utms = "1";
        private string s_utmhn = "";
        private string s_utmac = "";
        private const string s_utmr = "0";
        private const string s_utmp = "/";
        private const int c_session = 1;
        private const int c_source = 1;
        string c_domain_hash = "84097795";
        /// <summary>
        /// Builds one tracking request for an event and sends it without waiting for the response.
        /// Level_1 and Level_2 become the custom-variable name and value in slot key, and Level_3
        /// goes into the __utmv cookie. Returns early with a debug log when no network is reported.
        /// </summary>
        public void Send(string Level_1_KeyName, string Level_2_ValueName, string Level_3_UserDefineName, int key, Alririo.CareCenter.Plugin.ACCPlugin.PluginType type, bool IsALU)
        {
            Log.t("ACCUtilities::Analytics:Send()");            
            try
            {
                bool _bNetworkAvailable = NetWorkStatus.IsNetworkAvailable(0, false);

                if (!_bNetworkAvailable)
                {
                    Log.d("ACCUtilities::Analytics:Send(): No network.");
                    return;
                }
                // Unlisted plugin types fall back to the general pair. These instance fields are
                // the state that domainhash() reads later, so this switch must run before the hash
                // is taken.
                switch (type)
                {
                    case Plugin.ACCPlugin.PluginType.Checkup:
                        this.s_utmhn = _CheckupServerName;
                        this.s_utmac = _CheckupServerID;
                        break;
                    case Plugin.ACCPlugin.PluginType.Tuneup:
                        this.s_utmhn = _TuneupServerName;
                        this.s_utmac = _TuneupServerID;
                        break;
                    case Plugin.ACCPlugin.PluginType.Update:
                        this.s_utmhn = _UpdateServerName;
                        this.s_utmac = _UpdateServerID;
                        break;
                    default:
                        this.s_utmhn = _ACCServerName;
                        this.s_utmac = _ACCServerID;
                        break;
                }
                //安装环境分离，测试环境改变发送地址
                if (DateTime.UtcNow.Year <= 2014)
                {
                    if (DateTime.UtcNow.Month < 9)
                    {
                        this.s_utmhn = "www.gatest.example";
                        this.s_utmac = "UA-XXXXXXXX-2";
                    }
                }

                //1.Preset
                StringBuilder s_utmService = new StringBuilder();
                s_utmService.Append(@"http://www.google-analytics.com/__utm.gif");
                StringBuilder s_utmcc = new StringBuilder();

                //2.Page tracking variables
                s_utmService.Append("?utmwv=" + s_utmwv);
                s_utmService.Append("&utms=" + s_utms);
                Random r = new Random(Guid.NewGuid().GetHashCode());
                // utmn is a random number, so each request URL differs from the last.
                s_utmService.Append("&utmn=" + r.Next(0, 2000000000));
                // After the host, utme adds the event as a custom variable: 8(...) holds the name
                // and 9(...) the value, each prefixed by the slot key and '!'. For example, key 1
                // with "Lang" and "en" gives 8(1!Lang)9(1!en). These two strings go into the URL
                // unescaped.
                s_utmService.Append("&utmhn=" + s_utmhn);
                
                //3.Events (optional)
                s_utmService.Append("&utme=8(" + key + "!" + Level_1_KeyName + ")9(" + key + "!" + Level_2_ValueName + ")");

                s_utmul = System.Globalization.CultureInfo.CurrentCulture.ToString(); 

                //5.Additional Campaign Tracking Parameters
                s_utmService.Append("&utmul=" + s_utmul);
                s_utmService.Append("&utmr=" + s_utmr);
                s_utmService.Append("&utmp=" + s_utmp);
                s_utmService.Append("&utmac=" + s_utmac);

                //6.Go images 
                string domain_hash = domainhash();
                c_domain_hash = domain_hash;
                // __utma is the domain hash, a random visitor number, the first, previous and
                // current visit times, and then the session count. All three times are the same
                // current value.
                s_utmcc.Append("&utmcc=__utma=" + domain_hash);
                Random r_IP = new Random(Guid.NewGuid().GetHashCode());
                s_utmcc.Append("." + r_IP.Next(0, 2000000000));
                IFormatProvider culture = new CultureInfo(@s_utmul);
                // Seconds since the Unix epoch are the tick difference between UTC now and the
                // parsed epoch; Duration keeps the span positive before it is truncated to int.
                DateTime dt = DateTime.ParseExact("19700101000000", "yyyyMMddHHmmss", culture);
                TimeSpan ds = new TimeSpan(dt.Ticks);
                DateTime dtn = DateTime.UtcNow;
                TimeSpan dsn = new TimeSpan(dtn.Ticks);
                TimeSpan elapsed = (dsn.Subtract(ds)).Duration();

                s_utmcc.Append("." + (int)elapsed.TotalSeconds);
                s_utmcc.Append("." + (int)elapsed.TotalSeconds);
                s_utmcc.Append("." + (int)elapsed.TotalSeconds);
                s_utmcc.Append("." + c_session);
                // __utmz records a direct visit: the domain hash, the time, the session and source
                // counts, and then fixed campaign fields.
                s_utmcc.Append(";+__utmz=" + domain_hash);             
                s_utmcc.Append("." + ((int)elapsed.TotalSeconds));
                s_utmcc.Append("." + (c_session));
                s_utmcc.Append("." + (c_source));
                s_utmcc.Append(".utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)");
                s_utmcc.Append(";+__utmv=" + domain_hash);
                // Only this user-defined value is URL-escaped, giving a segment such as
                // __utmv=<hash>.<escaped text>.
                s_utmcc.Append("." + Uri.EscapeDataString(Level_3_UserDefineName));
                s_utmcc.Append(";&utmu=q~");

                //7.Send
                s_utmService.Append(s_utmcc.ToString());

                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create
                        (s_utmService.ToString()
                        );

                    req.Timeout = 5 * 1000;
                    req.Method = "GET";                    
                    // Send returns as soon as the GET is started; the response, or its failure, is
                    // handled in RespCallback.
                    req.BeginGetResponse(new AsyncCallback(RespCallback), req);
                }
                catch (Exception e)
                {
                    Log.w("ACCUtilities::Analytics:Send()", e);
                }
            }
            catch (Exception e)
            {
                Log.w("ACCUtilities::Analytics:Send()", e);
            }
            Log.t("ACCUtilities::Analytics:Send(): End.");
        }
        //基本返回数据操作
        private static void RespCallback(IAsyncResult asynchronousResult) 
        {
            // Completes the request that Send started. The response body is never read, only
            // closed so the connection is released, and errors are logged at debug level.
            Log.t("ACCUtilities::Analytics:RespCallback()");
            HttpWebResponse resp=null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                resp = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
            }
            catch (Exception e)
            {
                Log.d("ACCUtilities::Analytics:RespCallback()", e);
            }
            finally 
            {
                if (resp!=null)
                {
                    resp.Close();
                }
            }
        }
        //計算domain_hash
        public string domainhash()
        {
            // Hashes the host chosen by the latest Send call on this instance.
            return domainhash(s_utmhn);
        }

        public string domainhash(string hashStr)
        {
            int i = 0;
            int j = 0;
            int n = 0;
            int strL = hashStr.Length;
            // Walks the bytes from the last index down to 0, so the hash is built from right to
            // left.
            for (int k = strL - 1; k >= 0; k--)
            {
                // Parsing the byte's decimal text just widens it to int.
                j = int.Parse("" + charCodeAt(k, hashStr));
                // Shifts the running value left 6 bits and keeps the low 28 (268435455 is
                // 0x0FFFFFFF), then adds the byte plus the byte shifted left 14. The multiply may
                // wrap in unchecked int arithmetic, which leaves the kept 28 bits unchanged. For
                // "a" (byte 97): n = 0 + 97 + 97*16384 = 1589345.
                n = ((n * (int)Math.Pow(2, 6)) & 268435455) + j + (j * (int)Math.Pow(2, 14));
                // 266338304 is 0x0FE00000, bits 21 to 27; if any of them are set, they are shifted
                // down 21 bits and XORed into the value. For "a", 1589345 is below 2^21, so
                // nothing is folded and the hash is "1589345".
                i = ((n) & 266338304);
                if (i != 0)
                {
                    n = (n ^ (i / (int)Math.Pow(2, 21)));
                }
            }
            return n.ToString();
        }
        /**
        * Returns the UTF-8 byte of the string at the given index
        * @param n index
        * @param str string
        * @return
        * */
        public byte charCodeAt(int n, String str)
        {
            return Encoding.UTF8.GetBytes(str)[n];
        }
    }
}

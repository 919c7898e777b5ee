/*
 * Shows a window with up to three tabs, each offering one recommended application package found
 * under a fixed folder, and installs the chosen package on request. The constructor scans the
 * package folders and builds PackageList with tab numbers 1, 2, 3 and so on. Window_Initialized
 * and Window_Loaded then fill each tab with its cover image, text and install-button state. An
 * install click queues InstallPackage on the thread pool. InstallPackage first asks a named-pipe
 * service to install the package; if that times out, it checks a DSA signature over the package's
 * installer files and runs the installer itself. Every control update from a pool thread goes
 * through InstallBtnChange, which posts it to the window's dispatcher.
 */
using LogDebug;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml;
using Alririo.CareCenter.ACCUtilities;
using TsDotNetLib;

namespace Alririo.CareCenter.CareCenter
{
    public partial class SModeChangeWindow : Window
    {
        /// <summary>
        /// One accepted package folder, with the text shown on its tab and the values needed to
        /// check for and install it.
        /// </summary>
        public struct PackageItem
        {
            public string AppName;
            public string Title;
            public string Description;
            /// <summary>
            /// 1-based tab number given in scan order. It links the package to the Tab1/Tab2/Tab3
            /// controls and to the order value passed around by the install handlers.
            /// </summary>
            public int index;
            /// <summary>
            /// Read from the decrypted Setting.xml. GetProductExistCheck wraps it in braces and
            /// upper-cases it to find an uninstall registry key, and InstallPackage encrypts it
            /// before sending it to the service.
            /// </summary>
            public string GUID;
            public string RootFolderPath;
            public PackageItem(string _appName, string _Title, string _Description, int _index,string _GUID,string _rootFolderPath)
            {
                this.AppName = _appName;
                this.Title = _Title;
                this.Description = _Description;
                this.index = _index;
                this.GUID = _GUID;
                this.RootFolderPath = _rootFolderPath;
            }
        }

        /// <summary>
        /// Each direct subfolder of this root is a candidate package. It is accepted only if it
        /// passes every check in the constructor.
        /// </summary>
        private string PackagePath = @"C:\OEM\Preload\RecommendedApp\";
        public readonly string UnInstallKeyPath86 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"; //Reg path for 32 bit windows
        public readonly string UnInstallKeyPath64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";//Reg path for 64 bit windows

        /// <summary>
        /// Filled once in the constructor and read afterwards. The UI handlers only act on items
        /// whose index is 1, 2 or 3.
        /// </summary>
        private List<PackageItem> PackageList = new List<PackageItem>();

        private bool _bLoadedEnd;

        /// <summary>
        /// Built-in English fallbacks. The constructor replaces them with localized resource
        /// strings, and they become the install button's label for each state.
        /// </summary>
        private string str_install = "Install";
        private string str_installed = "Installed";
        private string str_installing = "Installing";

        /// <summary>
        /// Returns the user's UI language as a Windows LANGID. GetSupportedLangID reads the
        /// primary-language part from it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UInt16 GetUserDefaultUILanguage();

        //Window Close Event
        public event EventHandler<RoutedEventArgs> Event_Click_Close;

        /// <summary>
        /// Builds PackageList before InitializeComponent so that the handlers that read the list,
        /// such as Window_Initialized, find it complete. Any failure in the outer try, such as a
        /// missing package root or a missing resource, is logged, and the window opens with no
        /// packages.
        /// </summary>
        public SModeChangeWindow()
        {

            try
            {
                 // FindResource throws if a key is missing. The outer catch then takes over, the
                 // remaining labels keep their defaults, and no package folders are scanned.
                 str_install = (string)Application.Current.FindResource(@"MUI_Install");
                 str_installed = (string)Application.Current.FindResource(@"MUI_Installed");
                 str_installing = (string)Application.Current.FindResource(@"MUI_Installing");

                // Throws if the package root does not exist. The outer catch logs this and
                // PackageList stays empty.
                string[] dirs = Directory.GetDirectories(PackagePath);

                // Numbers only the folders that are accepted, so indices stay contiguous from 1.
                // For example, if the second of three folders is rejected, the other two get 1 and
                // 2.
                int tmpNumber = 1;
                foreach (string dir in dirs)
                {
                    string strAppName = string.Empty;
                    string title = string.Empty;
                    string description = string.Empty;
                    string strGUID = string.Empty;
                    int orderNumber = -1;

                    // Any exception in this block, such as a missing or malformed Languages.xml or
                    // Setting.xml, drops only this folder. The scan then moves on to the next one.
                    try
                    {
                        string languageFilePath = Path.Combine(dir, @"Languages.xml");
                        XmlDocument doc = new XmlDocument();
                        doc.Load(languageFilePath);

                        // Lowercased because the language node is matched by its name attribute.
                        // For example, a Korean UI yields "KO", which becomes "ko".
                        string strlocalLanguage = GetSupportedLangID().ToLower();

                        XmlNode nodeLanguage = doc.SelectSingleNode(@"/Languages/Language[@name='" + strlocalLanguage + @"']");

                        // If there is no node for the current language, title and description stay
                        // empty, but the package can still be accepted.
                        if (nodeLanguage != null)
                        {
                            try
                            {
                                title = nodeLanguage.SelectSingleNode("Title").InnerText;
                            }
                            catch (Exception)
                            {
                                // A Language node with no Title child makes SelectSingleNode
                                // return null. InnerText then throws, and the folder is skipped.
                                continue;
                            }

                            try
                            {
                                description = nodeLanguage.SelectSingleNode("Description").InnerText;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        string settingFile = Path.Combine(dir, @"Setting.xml");
                        AES aes = new AES();
                        // Setting.xml is stored encrypted. It is decrypted to a string and loaded
                        // into the same XmlDocument, replacing the language document.
                        doc.LoadXml(aes.DecryptFileToString(settingFile));
                        XmlNode nodeSettingFile = doc.SelectSingleNode(@"/Settings");
                        try
                        {
                            strAppName = nodeSettingFile.SelectSingleNode("AppName").InnerText;
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        try
                        {
                            strGUID = nodeSettingFile.SelectSingleNode("GUID").InnerText;
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        // A package needs a non-empty Images folder and a non-empty Installer
                        // folder. Otherwise it gets no tab, even if its settings are complete.
                        if(!Directory.Exists(Path.Combine(dir, @"Images")) || Directory.GetFiles(Path.Combine(dir, @"Images")).Length == 0)
                        {
                            continue;
                        }

                        if (!Directory.Exists(Path.Combine(dir, @"Installer")) || Directory.GetFiles(Path.Combine(dir, @"Installer")).Length == 0)
                        {
                            continue;
                        }

                        // Empty AppName or GUID values are rejected here, while missing elements
                        // were already rejected by the catches above.
                        if (!string.IsNullOrEmpty(strAppName) && !string.IsNullOrEmpty(strGUID))
                        {
                            orderNumber = tmpNumber++;
                            PackageItem tmpPackageItem = new PackageItem(strAppName, title, description, orderNumber, strGUID, dir);
                            PackageList.Add(tmpPackageItem);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Per-folder failures are swallowed without logging, so only failures outside the
                // folder loop reach this log line.
                Log.i(@"[SModeChangeWindow] Exception is : " + ex.ToString());
            }

            // Runs even when the scan failed, so the window always loads its markup.
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions other than TimeoutException escape to
        /// Install_btn_Click, which logs them and re-enables the button. Every outcome ends in an
        /// InstallBtnChange call or an exception.
        /// </summary>
        private void InstallPackage(int _order)
        {
            string TargetGUID = string.Empty;
            string RootFolderPath = string.Empty;
            // Looks up the package by tab number. If nothing matches, the GUID and root folder
            // stay empty.
            foreach (PackageItem item in PackageList)
            {
                if(item.index == _order)
                {
                    TargetGUID = item.GUID;
                    RootFolderPath = item.RootFolderPath;
                    break;
                }
            }

            int executeStatus = -1;
            int errorCode = -1;
            try
            {
                Log.i(@"[InstallPackage] TargetGUID is : " + TargetGUID);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(TargetGUID);
                AES tmpAES = new AES();

                // The GUID is UTF-8 encoded, encrypted, and sent in that encrypted form as the
                // command argument.
                TargetGUID = tmpAES.EncryptData(bytes);

                NamedPipeClientStream client = new NamedPipeClientStream(".", "treadstone_asmc_service", PipeDirection.InOut);
                // Throws TimeoutException if the service pipe cannot be connected within 5000 ms.
                // That is what switches to the local-install path below.
                client.Connect(5000);
                IPCMethods.SendCommandByNamedPipe(client, 0, new object[] { TargetGUID});
                client.WaitForPipeDrain();

                // The reply is read into a fixed 256-byte buffer. The payload copied from it must
                // fit in bytesGUID, which is also 256 bytes.
                byte[] buffer = new byte[256];
                byte[] bytesGUID = new byte[256];
                    
                client.Read(buffer, 0, buffer.Length);
                Thread.Sleep(1000);

                // Reads the reply layout the code expects: a 32-bit status at offset 1, an error
                // code at offset 5, a byte count at offset 9, and that many bytes of text starting
                // at offset 13.
                executeStatus = BitConverter.ToInt32(buffer, 1);
                errorCode = BitConverter.ToInt32(buffer, 5);
                int count = BitConverter.ToInt32(buffer, 9);
                Array.Copy(buffer, 13, bytesGUID, 0, count);
                // The returned GUID is UTF-16 text in a zero-filled buffer. Trailing NULs are
                // trimmed before it is decrypted for the log.
                string cypherGUID = Encoding.Unicode.GetString(bytesGUID);
                cypherGUID = cypherGUID.Trim('\0');

                Log.i("[InstallPackage] error_code is : " + errorCode + " cypher_GUID : " + cypherGUID + " descrypGUID is : " + tmpAES.DecryptData(cypherGUID) + "");
                client.Close();

                // The service path counts as installed only when the error code is 0 and the
                // status is 4. Any other pair re-enables the Install button.
                if (errorCode == 0 && executeStatus == 4)
                {
                    InstallBtnChange(_order, str_installed, false);
                }
                else
                {
                    InstallBtnChange(_order, str_install, true);
                }

            }
            catch (TimeoutException ex)
            {
                Log.e("[InstallPackage] TimeoutException  : " + ex);

                // Local fallback. fpex.xml in the Installer folder lists the files covered by the
                // signature, and the signature text is held in its Pattern node.
                string publickeyLocalPath = Path.Combine(RootFolderPath, @"pubke.xml");
                string installerFolderPath = Path.Combine(RootFolderPath, @"Installer");
                string fpexFile = Path.Combine(installerFolderPath, @"fpex.xml");

                string cypher = string.Empty;
                List<string> includedFilePaths = new List<string>();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fpexFile);
                    // If fpex.xml is missing or lacks the Pattern node, the exception is logged
                    // and cypher and the file list stay as they were. Verification then runs on
                    // whatever was collected.
                    cypher = doc.SelectSingleNode(@"/FixpackExtension/Validation/Pattern").InnerText;
                    foreach (XmlNode node in doc.SelectNodes(@"/FixpackExtension/Validation/Files/File"))
                    {
                        includedFilePaths.Add(Path.Combine(installerFolderPath, node.InnerText));
                    }
                }
                catch (Exception fpexFileEx)
                {
                    Log.d("[InstallPackage] GetInfoFromfpexFile : " , fpexFileEx);
                }

                Log.d("[InstallPackage] Cypher is: " + cypher);

                // The installer runs only if the signature over the listed files verifies. On
                // failure the button goes back to Install and the method returns.
                if (!VerifyFolderDSA(includedFilePaths.ToArray(), cypher, publickeyLocalPath))
                {
                    InstallBtnChange(_order, str_install, true);
                    Log.d("[InstallPackage] DSA Verify failed.");
                    return;
                }

                //Binary Files installer
                string execFileName = string.Empty;
                string execArgument = string.Empty;
                // Setting.xml is decrypted again to get the installer's file name and arguments.
                // Missing Installer or Parameter elements leave empty strings.
                XmlDocument settingDoc = new XmlDocument();
                string settingFile = Path.Combine(RootFolderPath, @"Setting.xml");
                AES commonAES = new AES();
                settingDoc.LoadXml(commonAES.DecryptFileToString(settingFile));
                XmlNode nodeSettingFile = settingDoc.SelectSingleNode(@"/Settings");
                try
                {
                    execFileName = nodeSettingFile.SelectSingleNode("Installer").InnerText;
                }
                catch (Exception)
                {
                }

                try
                {
                    execArgument = nodeSettingFile.SelectSingleNode("Parameter").InnerText;
                }
                catch (Exception)
                {
                }

                Log.d(@"[SModeChangeWindow] [InstallPackage] Installer : " + execFileName + " Parameter : " + execArgument);
                Log.d(@"[SModeChangeWindow] [InstallPackage] file name : " + Path.Combine(RootFolderPath, @"Installer", execFileName));
                // The installer path is resolved inside the package's Installer folder, and the
                // process starts with a hidden window.
                Process execInstaller = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = Path.Combine(RootFolderPath, @"Installer", execFileName),
                        Arguments = execArgument,
                    }
                };

                execInstaller.Start();
                // Blocks this pool thread until the installer exits. The UI stays responsive
                // because only dispatcher posts touch the controls.
                execInstaller.WaitForExit();
                errorCode = execInstaller.ExitCode;
                Log.d(@"[SModeChangeWindow] [InstallPackage] ExitCode result: " + errorCode);

                // Exit code 0 means the install succeeded. Any other exit code re-enables the
                // Install button.
                if(errorCode == 0)
                {
                    InstallBtnChange(_order, str_installed, false);
                }
                else
                {
                    InstallBtnChange(_order, str_install, true);
                }

            }

        }

        public void LoadedEnd()
        {
            // The flag is set before Close, so it is already true while closing runs.
            _bLoadedEnd = true;
            Close();
        }

        private void Minimize_Button_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Maximize_Button_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, including Minimized, switches to Normal.
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Listeners are notified before the window closes, so they still see it open.
            Event_Click_Close(sender, e);
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Drops the always-on-top state once the window has loaded.
            this.Topmost = false;

            // Hides tabs with no package. A count of 3 or more hides nothing, and packages beyond
            // the third have no tab.
            switch (PackageList.Count)
            {
                case 0:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Tab1_btn.Visibility = Visibility.Collapsed;
                        Tab1_gd.Visibility = Visibility.Collapsed;
                        Tab2_area.Visibility = Visibility.Collapsed;
                        Tab3_area.Visibility = Visibility.Collapsed;
                    }));
                    break;
                case 1:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Tab2_area.Visibility = Visibility.Collapsed;
                        Tab3_area.Visibility = Visibility.Collapsed;
                    }));
                    break;
                case 2:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Tab3_area.Visibility = Visibility.Collapsed;
                    }));
                    break;
            }

            // Each package's button starts as Installed and disabled when it is found in the
            // registry, and as Install and enabled otherwise.
            foreach (PackageItem _item in PackageList)
            {
                
                bool installed = false;

                ProductExistFlag productExistFlag = GetProductExistCheck(_item.GUID);

                // An Unknown result, when neither uninstall key could be opened, leaves installed
                // false, so the package is offered for install.
                if(productExistFlag == ProductExistFlag.NotExist )
                {
                    installed = false;
                }
                else if(productExistFlag == ProductExistFlag.SoftwareExisted)
                {
                    installed = true;
                }

                if(installed)
                {
                    InstallBtnChange(_item.index, str_installed,false);
                }
                else
                {
                    InstallBtnChange(_item.index, str_install, true);
                }


                // The index picks which tab's title, description and tab-button caption receive
                // the package text. Indices above 3 are ignored.
                switch (_item.index)
                {
                    case 1:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab1_Title_tb.Text = _item.Title;
                            Tab1_Description_tb.Text = _item.Description;
                            Tab1_btn.Content = _item.Title;
                        }));
                        break;
                    case 2:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab2_Title_tb.Text = _item.Title;
                            Tab2_Description_tb.Text = _item.Description;
                            Tab2_btn.Content = _item.Title;
                        }));
                        break;
                    case 3:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab3_Title_tb.Text = _item.Title;
                            Tab3_Description_tb.Text = _item.Description;
                            Tab3_btn.Content = _item.Title;
                        }));
                        break;
                }

            }
        }

        void _Closing(object sender,EventArgs e)
        {
            // Gives input back to the owner window and detaches this handler, so it runs only once
            // for each subscription.
            Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }

        /// <summary>
        /// Maps the UI language to the name used in Languages.xml. Any unmatched language or
        /// failure gives "EN".
        /// </summary>
        private static string GetSupportedLangID()
        {
            string strLangID = "EN";

            try
            {
                ushort LangID = GetUserDefaultUILanguage();
                // Only the low byte is compared. For example, LANGID 0x0412 gives 0x12, which maps
                // to "KO", and 0x0407 gives 0x07, which maps to "DE".
                ushort priLang = (ushort)(LangID & 0xff);

                // This check is separate from the chain below. An English match is then
                // overwritten by nothing, because 0x09 falls to the final else, which also gives
                // "EN".
                if (priLang == 0x09)
                {
                    strLangID = "EN";
                }

                if (priLang == 0x12)
                {
                    strLangID = "KO";
                }
                else if (priLang == 0x02)
                {
                    strLangID = "BG";
                }
                else if (priLang == 0x04)
                {
                    // Chinese is the one case that looks at the full LANGID. 0x0004 and 0x0804
                    // give "ZH-CHS", and any other 0x04 value, such as 0x0404, gives "ZH-CHT".
                    if (LangID == 0x0004 || LangID == 0x0804)
                    {
                        strLangID = "ZH-CHS";
                    }
                    else
                    {
                        strLangID = "ZH-CHT";
                    }
                }
                else if (priLang == 0x05)
                {
                    strLangID = "CS";
                }
                else if (priLang == 0x06)
                {
                    strLangID = "DA";
                }
                else if (priLang == 0x07)
                {
                    strLangID = "DE";
                }
                else if (priLang == 0x08)
                {
                    strLangID = "EL";
                }
                else if (priLang == 0x0A)
                {
                    strLangID = "ES";
                }
                else if (priLang == 0x0B)
                {
                    strLangID = "FI";
                }
                else if (priLang == 0x0C)
                {
                    strLangID = "FR";
                }
                else if (priLang == 0x0E)
                {
                    strLangID = "HU";
                }
                else if (priLang == 0x10)
                {
                    strLangID = "IT";
                }
                else if (priLang == 0x11)
                {
                    strLangID = "JA";
                }
                else if (priLang == 0x13)
                {
                    strLangID = "NL";
                }
                else if (priLang == 0x14)
                {
                    strLangID = "NO";
                }
                else if (priLang == 0x15)
                {
                    strLangID = "PL";
                }
                else if (priLang == 0x16)
                {
                    strLangID = "PT";
                }
                else if (priLang == 0x18)
                {
                    strLangID = "RO";
                }
                else if (priLang == 0x19)
                {
                    strLangID = "RU";
                }
                else if (priLang == 0x1A)
                {
                    strLangID = "HR";
                }
                else if (priLang == 0x1B)
                {
                    strLangID = "SK";
                }
                else if (priLang == 0x1D)
                {
                    strLangID = "SV";
                }
                else if (priLang == 0x1F)
                {
                    strLangID = "TR";
                }
                else if (priLang == 0x22)
                {
                    strLangID = "UK";
                }
                else if (priLang == 0x24)
                {
                    strLangID = "SL";
                }
                else if (priLang == 0x25)
                {
                    strLangID = "ET";
                }
                else if (priLang == 0x26)
                {
                    strLangID = "LV";
                }
                else if (priLang == 0x27)
                {
                    strLangID = "LT";
                }
                else
                {
                    strLangID = "EN";
                }
            }
            catch (Exception)
            {
            }

            return strLangID;
        }

        private void Tab1_btn_Click(object sender, RoutedEventArgs e)
        {
            Tab_Change(1);
        }

        private void Tab2_btn_Click(object sender, RoutedEventArgs e)
        {
            Tab_Change(2);
        }

        private void Tab3_btn_Click(object sender, RoutedEventArgs e)
        {
            Tab_Change(3);
        }

        /// <summary>
        /// Highlights the chosen tab's button in opaque black and dims the others to alpha 143. It
        /// shows only the chosen grid, and Hidden keeps the other grids' layout space. Other index
        /// values do nothing.
        /// </summary>
        private void Tab_Change(int _index)
        {

            switch(_index)
            {
                case 1:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SolidColorBrush tmpBrush1 = new SolidColorBrush();
                        tmpBrush1.Color = Color.FromArgb(255, 0, 0, 0);
                        Tab1_btn.Foreground = tmpBrush1;

                        SolidColorBrush tmpBrush2 = new SolidColorBrush();
                        tmpBrush2.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab2_btn.Foreground = tmpBrush2;

                        SolidColorBrush tmpBrush3 = new SolidColorBrush();
                        tmpBrush3.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab3_btn.Foreground = tmpBrush3;

                        Tab1_gd.Visibility = Visibility.Visible;
                        Tab2_gd.Visibility = Visibility.Hidden;
                        Tab3_gd.Visibility = Visibility.Hidden;
                    }));
                    break;
                case 2:

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SolidColorBrush tmpBrush1 = new SolidColorBrush();
                        tmpBrush1.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab1_btn.Foreground = tmpBrush1;

                        SolidColorBrush tmpBrush2 = new SolidColorBrush();
                        tmpBrush2.Color = Color.FromArgb(255, 0, 0, 0);
                        Tab2_btn.Foreground = tmpBrush2;

                        SolidColorBrush tmpBrush3 = new SolidColorBrush();
                        tmpBrush3.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab3_btn.Foreground = tmpBrush3;

                        Tab1_gd.Visibility = Visibility.Hidden;
                        Tab2_gd.Visibility = Visibility.Visible;
                        Tab3_gd.Visibility = Visibility.Hidden;
                    }));
                    break;
                case 3:

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SolidColorBrush tmpBrush1 = new SolidColorBrush();
                        tmpBrush1.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab1_btn.Foreground = tmpBrush1;

                        SolidColorBrush tmpBrush2 = new SolidColorBrush();
                        tmpBrush2.Color = Color.FromArgb(143, 0, 0, 0);
                        Tab2_btn.Foreground = tmpBrush2;

                        SolidColorBrush tmpBrush3 = new SolidColorBrush();
                        tmpBrush3.Color = Color.FromArgb(255, 0, 0, 0);
                        Tab3_btn.Foreground = tmpBrush3;

                        Tab1_gd.Visibility = Visibility.Hidden;
                        Tab2_gd.Visibility = Visibility.Hidden;
                        Tab3_gd.Visibility = Visibility.Visible;
                    }));
                    break;
            }
        }

        private void Install_btn_Click(object sender, RoutedEventArgs e)
        {
            // Finds which tab's install button raised the click. An unknown sender leaves -1,
            // which InstallBtnChange ignores and InstallPackage matches to no package.
            int order = -1;
            if (sender == Tab1_Install_btn)
            {
                order = 1;
            }
            else if (sender == Tab2_Install_btn)
            {
                order = 2;
            }
            else if (sender == Tab3_Install_btn)
            {
                order = 3;
            }

            // The Installing label is posted from a pool thread, and InstallBtnChange marshals it
            // onto the dispatcher.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object _)
            {
                InstallBtnChange(order, str_installing, false);
            }));

            // The install runs off the UI thread so the pipe wait, signature check and installer
            // run do not freeze the window.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object _)
            {
                try
                {
                    InstallPackage(order);
                }
                catch (Exception ex)
                {
                    // Catches anything InstallPackage did not handle and puts the button back to
                    // Install, so it does not stay disabled on Installing.
                    Log.e("[InstallPackage] Exception : ", ex);
                    InstallBtnChange(order, str_install, true);
                }
            }));
        }

        /// <summary>
        /// Safe to call from any thread, because every control change is posted to the window's
        /// dispatcher. An index outside 1 to 3 changes nothing.
        /// </summary>
        private void InstallBtnChange(int _index,string _content,bool isEnable)
        {
            switch (_index)
            {
                case 1:

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Tab1_Install_btn_content.Text = _content;

                        // Enabling resets the label to white, so a hover colour set by
                        // Install_btn_MouseEnter does not remain. Disabling keeps the current
                        // colour.
                        if (isEnable)
                        {
                            SolidColorBrush tmpBrush = new SolidColorBrush();
                            tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                            Tab1_Install_btn_content.Foreground = tmpBrush;
                        }

                        Tab1_Install_btn.IsEnabled = isEnable;
                    }));

                    break;
                case 2:

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // For tabs 2 and 3 the update is posted again from inside the first
                        // callback, so it runs on a later dispatcher pass.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab2_Install_btn_content.Text = _content;

                            if ( isEnable)
                            {
                                SolidColorBrush tmpBrush = new SolidColorBrush();
                                tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                                Tab2_Install_btn_content.Foreground = tmpBrush;
                            }

                            Tab2_Install_btn.IsEnabled = isEnable;
                        }));
                    }));

                    break;
                case 3:

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab3_Install_btn_content.Text = _content;

                            if (isEnable)
                            {
                                SolidColorBrush tmpBrush = new SolidColorBrush();
                                tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                                Tab3_Install_btn_content.Foreground = tmpBrush;
                            }
                            Tab3_Install_btn.IsEnabled = isEnable;
                        }));
                    }));

                    break;
            }
        }

        /// <summary>
        /// Checks the Wow6432Node uninstall key first, then the native key only if the product was
        /// not found there. Unknown is returned only when neither key can be opened.
        /// </summary>
        public ProductExistFlag GetProductExistCheck(string GUID)
        {
            ProductExistFlag productExistFlag = ProductExistFlag.Unknown;

            //Check 64 bit windows
            using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(UnInstallKeyPath64))
            {
                if (rKey != null)
                {
                    List<string> subkeyList = new List<string>(rKey.GetSubKeyNames());
                    // The registry subkey name is expected as the braced, upper-cased GUID. For
                    // example, "ab12-cd34" becomes "{AB12-CD34}".
                    string UninstallkeyStr = "{" + GUID.ToUpperInvariant() + "}";
                    // List.Contains compares strings exactly, so a subkey stored in lower case
                    // does not match.
                    if (subkeyList.Contains(UninstallkeyStr))
                    {
                        productExistFlag = ProductExistFlag.SoftwareExisted;
                    }
                    else
                    {
                        productExistFlag = ProductExistFlag.NotExist;
                    }
                }
            }

            //Check 32 bit windows
            if (productExistFlag == ProductExistFlag.NotExist || productExistFlag == ProductExistFlag.Unknown)
            {
                // Reached when the first key was missing or lacked the GUID. A result from this
                // key replaces the earlier one.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(UnInstallKeyPath86))
                {
                    if (rKey != null)
                    {
                        List<string> subkeyList = new List<string>(rKey.GetSubKeyNames());
                        string UninstallkeyStr = "{" + GUID.ToUpperInvariant() + "}";
                        if (subkeyList.Contains(UninstallkeyStr))
                        {
                            productExistFlag = ProductExistFlag.SoftwareExisted;
                        }
                        else
                        {
                            productExistFlag = ProductExistFlag.NotExist;
                        }
                    }
                }
            }


            return productExistFlag;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless window by pressing the left button anywhere on it.
            DragMove();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Log.i(@"[SModeChangeWindow] [Window_Initialized] start");

            // The checkbox caption comes from the localized resources, like the install labels.
            this.chkbox_NoShow.Content = (string)Application.Current.FindResource(@"MUI_DoNotRemind");

            foreach(PackageItem item in PackageList)
            {
                // Each tab's background comes from Images\Cover.png in its package folder.
                string BGPath = Path.Combine(item.RootFolderPath,@"Images");
                BGPath = Path.Combine(BGPath, @"Cover.png");
                
                Log.i(@"[SModeChangeWindow] BGPath is : " + BGPath);

                // The URI is an absolute file path under the package folder. A package without a
                // Cover.png keeps its tab's own background.
                if (!File.Exists(BGPath))
                {
                    continue;
                }
                // The brush is built here and then posted to the dispatcher to be assigned to the
                // matching tab grid.
                ImageBrush imgB = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(BGPath, UriKind.RelativeOrAbsolute)),
                };

                switch (item.index)
                {
                    case 1:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab1_gd.Background = imgB;
                        }));
                        break;
                    case 2:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab2_gd.Background = imgB;
                        }));
                        break;
                    case 3:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Tab3_gd.Background = imgB;
                        }));
                        break;
                }

            }

            Log.i(@"[SModeChangeWindow] [Window_Initialized] end");
        }

        private void Install_btn_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover colour applies only to enabled buttons, so a disabled Installed or
            // Installing button keeps its look.
            if(((System.Windows.Controls.Button)sender).IsEnabled)
            {
                if (sender == Tab1_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 131, 184, 26);
                    Tab1_Install_btn_content.Foreground = tmpBrush;
                }
                else if (sender == Tab2_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 131, 184, 26);
                    Tab2_Install_btn_content.Foreground = tmpBrush;
                }
                else if (sender == Tab3_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 131, 184, 26);
                    Tab3_Install_btn_content.Foreground = tmpBrush;
                }
            }
        }

        private void Install_btn_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the white label on leave for enabled buttons, matching the colour
            // InstallBtnChange sets when enabling.
            if (((System.Windows.Controls.Button)sender).IsEnabled)
            {

                if (sender == Tab1_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                    Tab1_Install_btn_content.Foreground = tmpBrush;
                }
                else if (sender == Tab2_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                    Tab2_Install_btn_content.Foreground = tmpBrush;
                }
                else if (sender == Tab3_Install_btn)
                {
                    SolidColorBrush tmpBrush = new SolidColorBrush();
                    tmpBrush.Color = Color.FromArgb(255, 255, 255, 255);
                    Tab3_Install_btn_content.Foreground = tmpBrush;
                }
            }
        }

        /// <summary>
        /// Returns true only when the DSA signature in cypher matches a digest of the listed files.
        /// Any exception, such as a missing file, bad base64 or a missing resource, is logged and
        /// gives false.
        /// </summary>
        public bool VerifyFolderDSA(string[] includedFiles, string cypher, string _publickeyLocalPath)
        {
            LogDebug.Log.t("[SModeChangeWindow] VerifyFolderDSA() start");
            try
            {
                string[] fileList = includedFiles;
                string publickeyLocalPath = _publickeyLocalPath;
                // Sorts the array in place so the digest does not depend on the order of the
                // listed files. The caller passes a fresh array from ToArray.
                Array.Sort(fileList);

                RIPEMD160 RipeMD160 = RIPEMD160.Create();
                ArrayList list = new ArrayList();
                foreach (string tmpFilePath in fileList)
                {
                    // fpex.xml holds the signature itself, so it is left out of the signed data
                    // even if it is listed.
                    if (Path.GetFileName(tmpFilePath).Equals(@"fpex.xml"))
                    {
                        continue;
                    }


                    FileStream fileStream = new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read);
                    fileStream.Position = 0;
                    // Each file adds its 20-byte RIPEMD-160 hash to the list in sorted order. For
                    // example, two files give 40 bytes.
                    byte[] hashValue = RipeMD160.ComputeHash(fileStream);

                    for (int index = 0; index < hashValue.Length; index++)
                    {
                        list.Add(hashValue[index]);
                    }

                    fileStream.Close();

                }

                byte[] arrayToBeHashed = (byte[])list.ToArray(typeof(byte));
                SHA1 sha = SHA1.Create();
                // The concatenated file hashes are reduced to one 20-byte SHA-1 value, which is
                // what the signature is checked against.
                byte[] hash = sha.ComputeHash(arrayToBeHashed);
                DSACryptoServiceProvider dsaCryptoServiceProvider = new DSACryptoServiceProvider(1024);
                DSASignatureFormatter dsaFormatter = new DSASignatureFormatter(dsaCryptoServiceProvider);
                dsaFormatter.SetHashAlgorithm("SHA1");
                string structPrefix = "LiveUpdate";
                // The public key always comes from the PublicKey resource embedded in the
                // LiveUpdate assembly.
                var naturalR = Application.GetResourceStream(new Uri("pack://application:,,,/" + structPrefix + ";component"
                                                                                                                   + "/Resource/PublicKey" + "/" + "pubke.xml"));
                XmlDocument naturalXD = new XmlDocument();
                naturalXD.Load(naturalR.Stream);
                naturalR.Stream.Close();
                // Writes a copy of the embedded key to the package folder only when no file exists
                // there. The check itself never reads that local file.
                if (!File.Exists(_publickeyLocalPath))
                {
                    naturalXD.Save(publickeyLocalPath);
                }
                // Replaces the randomly generated 1024-bit key with the embedded public key before
                // verifying.
                dsaCryptoServiceProvider.FromXmlString(naturalXD.DocumentElement.OuterXml);
                byte[] signedHashValue = Convert.FromBase64String(cypher);
                // The decoded signature bytes are reversed before the check, so the Pattern text
                // is expected to hold them in the opposite order to what VerifySignature takes.
                Array.Reverse(signedHashValue);
                return dsaCryptoServiceProvider.VerifySignature(hash, signedHashValue);
            }
            catch (Exception e)
            {
                LogDebug.Log.d(@"CareCenter.SelfUpgradeJob::VerifyFolderDSA()", e);
            }
            // Reached only after an exception, so every failure counts as a failed verification.
            return false;
        }
    }
}

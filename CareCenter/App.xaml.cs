/*
 * Gates the start of the WPF application and builds its theme resources. OnStartup ends the
 * process in this order: first for a Guest account, then for a second copy of the same edition. It
 * then loads resources, ends the process for a non-administrator, and only then hands control to
 * the base startup. LoadResource picks one pack URI per resource layer from the DPI, brand, model
 * type and UI culture that CheckEnvironment reports, falls back to a fixed file when loading
 * fails, and then replaces the application's merged dictionaries with those layers. The admin
 * warning text comes from those dictionaries, so resources must load before that check.
 */
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.Plugin.ACCPlugin;
using LogDebug;
using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows;

namespace Alririo.CareCenter.CareCenter
{

    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field rather than a local, so the SingleInstance created in OnStartup stays
        /// referenced by the App after startup returns.
        /// </summary>
        private SingleInstance _singleInstance;

        /// <summary>
        /// Handles the Startup event of the App control.
        /// </summary>
        /// <param name="e">The <see cref="StartupEventArgs" /> instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before any other check, so a Guest session ends with exit code 0 before the
            // instance lock is taken or any window or resource is loaded.
            CheckGuestAccount();
            // One copy runs per edition; a second start ends at once.
            _singleInstance = new SingleInstance(CheckEnvironment.Instance.CheckModelType() == ModelType.ACC ? CareCenterCommon.INSTANCEMUTEXGUID : CareCenterCommon.INSTANCEMUTEXGUID_ACtC);
            if (!_singleInstance.IsSingleInstance)
            {
                // Shutdown would still let WPF open the StartupUri window.
                Environment.Exit(0);
            }
            // Must come before the admin check: the warning text is looked up by key in the
            // language dictionary merged here, and FindResource throws if the key cannot be found.
            LoadResource();
            // The program writes HKLM and ProgramData: a user who is not an administrator is
            // warned, and the program ends after the warning.
            if (!UserCompetence.IsAdmin)
            {
                AppWarningWindow.AdminWarningShow((string)FindResource("MUI_AdminWarning"));
                Environment.Exit(0);
            }
            // Reached only by a non-Guest, first, administrator instance; the base call raises the
            // Startup event.
            base.OnStartup(e);
        }

        /// <summary>
        /// Checks the guest account.
        /// </summary>
        private void CheckGuestAccount()
        {
            WindowsIdentity oWin = WindowsIdentity.GetCurrent();
            WindowsPrincipal oPrincipal = new WindowsPrincipal(oWin);
            // IsInRole tests the current Windows token against the built-in Guest group; a match
            // ends the process without any message.
            if (oPrincipal.IsInRole(WindowsBuiltInRole.Guest))
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Loads the resource.
        /// </summary>
        public void LoadResource()
        {
            // Stays empty if reading the culture throws before a value is set; the font step then
            // falls to others.xaml.
            string lang = string.Empty;
            //Default Resource
            ResourceDictionary themeBaseLayer = new ResourceDictionary();
            ResourceDictionary themeBaseLayerAlririo = new ResourceDictionary();
            ResourceDictionary themeBaseLayerUI = new ResourceDictionary();
            ResourceDictionary themeBaseLayerStyle = new ResourceDictionary();
            ResourceDictionary themeBaseLayerBrand = new ResourceDictionary();
            ResourceDictionary modelStyle = new ResourceDictionary();
            int dpi = 96;
            string brandName = "Alririo";
            dpi = CheckEnvironment.Instance.CheckDPI();
            // Spaces are stripped because the brand name becomes part of file and folder names
            // below, so a brand reported as "A B" is used as "AB".
            brandName = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            ModelType modelType = CheckEnvironment.Instance.CheckModelType();
            Log.i($"[LoadResource] Brand:{brandName} DPI:{dpi}");
            //############# Default Setting ########################### 
            try
            {
            // Setting Source loads the dictionary at once, so a missing file throws here, and the
            // catch replaces both files even if only one of them failed.
            if (modelType == ModelType.ACC)
            {
		    // DPI is part of the file name, so a DPI of 120 loads AlririoStyle_120.xaml. Only the
		    // ACC model uses this file family.
		    themeBaseLayerAlririo.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoStyle_" + dpi + ".xaml");
		    modelStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/ACC/ModelStyle.xaml");
            }
            else
            {
               themeBaseLayerAlririo.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoStyleACtC_" + dpi + ".xaml");
               modelStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/ACtC/ModelStyle.xaml");
            }
            }
            catch (Exception ex)
            {
		    // Both model types fall back to the ACC 96-DPI style and the ACC model style; this
		    // assignment sits outside any try, so a failure here propagates to the caller.
		    themeBaseLayerAlririo.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoStyle_96.xaml");
		    modelStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/ACC/ModelStyle.xaml");
                Log.e($"[LoadResource] Exception when Load Style:{brandName}Style_{dpi}.xaml", ex);
            }
            //############# Default Setting ###########################
            //############# MultiLanguage ################################
            try
            {
                // The UI culture is upper-cased so the comparisons below match any casing; pt-BR
                // and pt-br both become PT-BR.
                string culture = CultureInfo.CurrentUICulture.ToString().ToUpper();
                if (culture.Equals("PT-BR"))
                {
                    lang = "pt-BR";
                }
                else if (culture.Equals("NO") || culture.Equals("NB-NO") || culture.Equals("NN-NO"))
                {
                    lang = "no";
                }
                else
                {
                    // Other cultures use their parent's name, so a UI culture of de-DE gives lang
                    // de and loads de.xaml.
                    lang = CultureInfo.CurrentUICulture.Parent.Name;
                }
                // When MUIenv.dat exists under the common application data folder, the language
                // comes from the parent of the formatting culture instead, overriding every choice
                // above, including the pt-BR and Norwegian ones.
                if(File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\MUIenv.dat"))
                {
                    lang = CultureInfo.CurrentCulture.Parent.Name;
                }

                Log.i($"[LoadResource] Localization is :" + lang);
                // lang is lower-cased only for the file name, so pt-BR loads pt-br.xaml; the
                // unchanged value is what the font step compares.
                themeBaseLayer.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/MUI/" + lang.ToLower() + ".xaml");
            }
            catch (Exception ex)
            {
                // Any failure in choosing or loading the language file falls back to English.
                themeBaseLayer.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/MUI/en.xaml");
                Log.e($"[LoadResource] Exception when Load MultiLanguage:" +lang, ex);
            }
            //############# MultiLanguage ################################
            //############# Brand ################
            try
            {
                // Only the "founder" brand takes its UI file name from the brand name. Every other
                // brand gets an Alririo UI file chosen by model type.
                if (brandName.ToLowerInvariant().Equals("founder", StringComparison.OrdinalIgnoreCase))
                {
                    // Uses brandName with its spaces removed but its casing kept.
                    themeBaseLayerUI.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/" + brandName + "UI.xaml");
                }
                else if (CheckEnvironment.Instance.CheckModelType()==ModelType.ACC)
                {
                    themeBaseLayerUI.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoUI_ACC.xaml");
                }
                else
                {
                    themeBaseLayerUI.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoUI.xaml");
                }
            }
            catch (Exception ex)
            {
                // On failure the brand-named UI file is tried for every brand, not only founder.
                themeBaseLayerUI.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/" + brandName + "UI.xaml");
                Log.e($"[LoadResource] Exception when Load Style:{brandName}Style_{dpi}.xaml", ex);
            }
            //############# Brand ################
            //############# FontSetting ################
            try
            {
                // Case-sensitive ordinal match on the final lang, so only a value of exactly
                // zh-CHS, including one set through MUIenv.dat, selects the Chinese font settings.
                if (lang.Equals("zh-CHS"))
                {
                    themeBaseLayerStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/FontSetting/china.xaml");
                }
                else
                {
                    themeBaseLayerStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/FontSetting/others.xaml");
                }    
            }
            catch (Exception ex)
            {
                themeBaseLayerStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/FontSetting/others.xaml");
                Log.e($"[LoadResource] Exception when Load Style:{brandName}Style_{dpi}.xaml", ex);
            }
            //############# FontSetting ################
            //############# BrandImage ################
            try
            {
	        if (modelType == ModelType.ACtC)
                {
		    // The ACtC folder is named after the brand, so brand Alririo at 144 DPI loads
		    // ACtC/Alririo/BrandStyle_144.xaml.
		    themeBaseLayerBrand.Source = new Uri($"pack://application:,,,/" + CheckEnvironment.AssemblyName + $";component/Resource/Style/ACtC/" + $"{brandName}/BrandStyle_{dpi}.xaml");
		}
		else
		{
		    // ACC models always use the Alririo brand folder, whatever the detected brand.
		    themeBaseLayerBrand.Source = new Uri($"pack://application:,,,/" + CheckEnvironment.AssemblyName + $";component/Resource/Style/ACC/Alririo/BrandStyle_{dpi}.xaml");
		}
            }
            catch(Exception ex)
            {
		    // The fallback is the ACtC Alririo 96-DPI file for every model type.
		    themeBaseLayerBrand.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/ACtC/Alririo/BrandStyle_96.xaml");
		    Log.e($"[LoadResource] Exception when Load BrandImage:{brandName}/BrandStyle_{dpi}.xaml", ex); 
            }
            //############# BrandImage ################
            
            
            //Merge Resource
            if (Resources.MergedDictionaries.Count > 0)
            {
                // Clearing drops any merged dictionaries already on the application, including
                // those from an earlier LoadResource call, so the layers below replace them rather
                // than add to them.
                Resources.MergedDictionaries.Clear();
            }
            // Order matters: for a duplicate key WPF uses the dictionary merged last, so
            // modelStyle overrides the font settings, which override brand, UI, language and
            // finally the DPI style, in that order.
            if (themeBaseLayerAlririo != null) Resources.MergedDictionaries.Add(themeBaseLayerAlririo);
            if (themeBaseLayer != null) Resources.MergedDictionaries.Add(themeBaseLayer);
            if (themeBaseLayerUI != null) Resources.MergedDictionaries.Add(themeBaseLayerUI);
            if (themeBaseLayerBrand != null) Resources.MergedDictionaries.Add(themeBaseLayerBrand);
            if (themeBaseLayerStyle != null) Resources.MergedDictionaries.Add(themeBaseLayerStyle);
            if (modelStyle != null) Resources.MergedDictionaries.Add(modelStyle);
        }

    }
}

/*
 * Runs the launch window shown while the application starts. The constructor loads a window icon
 * chosen by model type and brand and swaps the brand into the title. For ACC models it also picks
 * a brand background and a dot-style waiting animation. The caller closes the window through
 * LoadedEnd when loading finishes, while the close button first raises Event_Click_Close to
 * subscribers and then closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;
using ACtCLib;
using Alririo.CareCenter.ACCUIElements;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.CareCenter
{
    public partial class LaunchWindow : Window
    {
        /// <summary>
        /// Needs a subscriber before the close button is clicked, since btn_Close_Click invokes it
        /// without a null check.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Event_Click_Close;


        private bool _bLoadedEnd = false;

        private void ChangeAppIcon()
        {
            // ACC models always use the "Alririo" icon folder, whatever brand is found.
            string strBrand = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckBrand();
            // The resource path is Images/{type}/{brand}/icon.ico, so an ACtC model takes its
            // brand folder from CheckBrand, while an ACC model resolves to
            // Images/ACC/Alririo/icon.ico.
            string type = "ACtC";
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.ACC)
            {
                type = "ACC";
                strBrand = "Alririo";
            }


            Stream stream = Application.GetResourceStream(new Uri(string.Format("pack://application:,,,/CareCenter;component/Resource/Images/{0}/{1}/icon.ico", type, strBrand))).Stream;
            // Copies the resource byte by byte into a buffer, then converts the whole array into
            // the bitmap used as the window icon.
            List<byte> imageBuffer = new List<byte>();
            int c = 0;
            // ReadByte returns -1 at end of stream, which is not part of the icon.
            while (c >= 0)
            {
                c = stream.ReadByte();
                if (c >= 0)
                {
                    imageBuffer.Add((byte)c);
                }
            }
            stream.Close();

            var imageD = Alririo.CareCenter.ACCUtilities.CommUtils.ByteArrayToBitmapImage(imageBuffer.ToArray());

            this.Icon = imageD;
        }

        /// <summary>
        /// 這個function 是為了避開MonitorDataHelper之下dll會舊而寫
        /// </summary>
        public ImageBrush LoadImage(string imageName)
        {
            ImageBrush imageBrush = new ImageBrush();
            BitmapImage bitmapImageResult;
            // Builds a new brush on each call around the bitmap returned by CommUtils.GetImageRef.
            bitmapImageResult = Alririo.CareCenter.ACCUtilities.CommUtils.GetImageRef(imageName);
            imageBrush.ImageSource = bitmapImageResult;
            return imageBrush;
        }

        public LaunchWindow()
        {
            InitializeComponent();
            ChangeAppIcon();
            // Only the top bar, not the whole window, flips right-to-left for Arabic UI cultures.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                this.gb_TopBar.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // Unknown brands fall back to "Alririo".
            string TitleBranding = "Alririo";
            var brand = ACtCLib.CommLib.GetBrand();
            if (brand == ACtCLib.Brand.Alririo)
            {
                TitleBranding = "Alririo";
            }
            else if (brand == ACtCLib.Brand.Gateway)
            {
                 TitleBranding = "Gateway";
            }
            else if (brand == ACtCLib.Brand.Packardbell)
            {
                 TitleBranding = "PackardBell";
            }
            else if (brand == ACtCLib.Brand.Founder)
            {
                TitleBranding = "Founder";
            }
            else
            {
                TitleBranding = "Alririo";
            }
            // Only the "Alririo" part of the title changes, so "Alririo Care Center" becomes
            // "Gateway Care Center".
            this.Title.Text = this.Title.Text.Replace("Alririo", TitleBranding);

            if (CheckEnvironment.Instance.CheckModelType() == ModelType.ACC)
            {
                CheckEnvironment.Instance.CheckDPI();

                // The default background stays for Alririo and for any brand without its own
                // branch below, such as Founder.
                ImageBrush image = this.FindResource("Background_LaunchWindow_New") as ImageBrush;
                if (TitleBranding == "Alririo")
                {
                    image = this.FindResource("Background_LaunchWindow_New") as ImageBrush;
                }
                else if (TitleBranding == "Gateway")
                {
                    image = this.FindResource("Background_LaunchWindow_New_gb") as ImageBrush;
                }
                else if (TitleBranding == "PackardBell")
                {
                    image = this.FindResource("Background_LaunchWindow_New_pb") as ImageBrush;
                }
                this.Background = image;
                this.waWaiting.Type = WaitingAnimation.WattingStyle.DotsWatting;
            }
        }

        /// <summary>
        /// Called when startup is done; it records that loading ended and closes the window without
        /// raising Event_Click_Close.
        /// </summary>
        public void LoadedEnd()
        {
            _bLoadedEnd = true;
            this.Close();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Event_Click_Close(sender, e); //call Event Handler
            this.Close();
        }

        private void btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the window has loaded it stops being topmost, so other windows can come in
            // front of it.
            this.Topmost = false;
        }
    }
}

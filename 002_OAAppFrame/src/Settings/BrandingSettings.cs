/*
 * Carries branding values: application name, web links, file extensions, splash label placement
 * and fonts, and colours. It also keeps an in-memory set of PNG graphics. LoadGraphics walks a
 * folder tree and fills two parallel lists: file names without extension and the loaded images,
 * matched by index. Image then finds a graphic by comparing its enum key, turned into a string by
 * GetGraphicKey, against those names. LoadGraphics must have succeeded before Image is called,
 * because until then the key list is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using OAAppFrame.GeneralTypes;

namespace OAAppFrame.Settings
{
    [Serializable]
    public class BrandingSettings
    {
        public string ApplicationName = "Noname";
        public string ForumURL = "http://www.vendor.example";
        public string ShopURL = "https://shop.noname.example";
        public string ShopURLDownloadFormatString = @"http://files.vendor.example/area1/Noname/{0}";
        public string VendorURL = @"http://www.vendor.example";
        public string ApplicationsFileExtension = "aec";
        public string DatasetFileExtension = "aed";
        public string TemplateFileExtension = "aet";

        //splash version number
        public bool ShowSplashVersionLabel = true;
        public int SplashVersionLabelX = -432;
        public int SplashVersionLabelY = 210;
        public int SplashVersionLabelFontSize = 7;
        public int SplashVersionLabelFontStyle = 0;
        public string SplashVersionLabelFontName = @"Arial";

        //splash license user name
        public int SplashLicenseLabelX = 10;
        public int SplashLicenseLabelY = -10;
        public int SplashLicenseLabelFontSize = 8;
        public int SplashLicenseLabelFontStyle = 0;
        public string SplashLicenseLabelFontName = @"Arial";

        public SerializableColor SplashLabelColor = Color.FromArgb(255, 171, 197, 171);
        public SerializableColor ApplicationTint = Color.FromArgb(60, 60, 60);

        /// <summary>
        /// Index i of this list names the image at index i of _GraphicList; LoadGraphics fills both
        /// together so the indexes stay paired.
        /// </summary>
        [NonSerialized]
        private List<string> _GraphicListKeys = null;

        [NonSerialized]
        private List<Image> _GraphicList = null;

        /// <summary>
        /// Each member's text must equal a PNG file name without its extension for Image to find
        /// it.
        /// </summary>
        public enum GraphicKeys
        {
            splash,
            BarOverlay
        }

        /// <summary>
        /// Searches linearly with case-sensitive string equality, so a file named "Splash.png" does
        /// not match splash. If the name occurs in several subfolders, the first one loaded wins.
        /// It throws when no name matches.
        /// </summary>
        public Image Image(GraphicKeys peGraphicKey)
        {
            for (int i = 0; i <= _GraphicListKeys.Count - 1; i++)
            {
                if (_GraphicListKeys[i] == GetGraphicKey(peGraphicKey))
                {
                    return _GraphicList[i];
                }
            }
            throw new Exception("File '" + peGraphicKey.ToString() + "' could not be found!");
        }

        /// <summary>
        /// Any value outside the two members yields an empty string, which Image never matches
        /// unless a file is named just ".png".
        /// </summary>
        public string GetGraphicKey(GraphicKeys peGraphicKeys)
        {
            switch (peGraphicKeys)
            {
                case GraphicKeys.splash:
                    return "splash";
                case GraphicKeys.BarOverlay:
                    return "BarOverlay";
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Both lists are reset first, so a failed load leaves them null or partly filled, never
        /// holding an earlier set.
        /// </summary>
        internal bool LoadGraphics(string psImagePath)
        {
            _GraphicList = null;
            _GraphicListKeys = null;

            long imageCount = 0;
            // GetExtension keeps the extension's case, so ".PNG" files are skipped by the exact
            // comparison below.
            string[] allowedImgFormats = new string[] { ".png" };

            try
            {
                // The search covers every subfolder. A missing or inaccessible folder throws here
                // and is rewrapped by the catch below.
                string[] filesImg = Directory.GetFiles(psImagePath, "*.*", SearchOption.AllDirectories);
                _GraphicList = new List<Image>();
                _GraphicListKeys = new List<string>();
                foreach (string f in filesImg)
                {
                    foreach (string allowedFormat in allowedImgFormats)
                    {
                        if (allowedFormat == Path.GetExtension(f))
                        {
                            System.Drawing.Bitmap img = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(f);
                            _GraphicListKeys.Add(Path.GetFileNameWithoutExtension(f));
                            _GraphicList.Add(System.Drawing.Image.FromFile(f));
                            // The count is checked after the image is added, so the 51st PNG is
                            // loaded, then the exception fires and ends the whole load.
                            imageCount += 1;
                            if (imageCount > 50)
                            {
                                throw new Exception("Maximum number of imported images was reached!");
                            }
                        }
                    }
                }
                // The method never returns false: it either reports true or throws.
                return true;
            }
            catch (Exception e)
            {
                // Rewraps any failure, including the image limit, as a plain Exception that
                // carries only the original message.
                throw new Exception(e.Message);
            }
        }
    }
}

/*
 * Turns the compiled screens in a project folder into an in-memory ScreenConfiguration held by one
 * shared ScreenManager. LoadScreenConfig reads each screen folder's Screen.json, builds a Screen
 * with a single layer whose elements come from CreateViscon, and swaps the finished configuration
 * in. ClearScreenConfig swaps in an empty one. Screen height and width are static values kept
 * apart from the configuration and set only through SetScreenHeightAndWidth.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVRELIO.SNETFACE.PLVisualIcons.VisconSNETFaceBase;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Interfaces;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;
using Newtonsoft.Json;

namespace EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers
{
    /// <summary>
    /// The compiled screens of the open project, by screen id.
    /// </summary>
    public class ScreenConfiguration
    {
        public Dictionary<long, Screen> ScreenCollection { get; } = new Dictionary<long, Screen>();
    }

    /// <summary>
    /// Loads the compiled screens and holds the size that screens are shown at.
    /// </summary>
    public class ScreenManager
    {
        public const string SCREEN_FILE_NAME = "Screen.json";
        private static readonly ScreenManager _Instance = new ScreenManager();
        private ScreenConfiguration _ScreenConfiguration = new ScreenConfiguration();

        /// <summary>
        /// Static, so they are 0 until SetScreenHeightAndWidth runs, and they keep their values
        /// when screens are loaded or cleared.
        /// </summary>
        public static double SCREEN_HEIGHT { get; private set; }
        public static double SCREEN_WIDTH { get; private set; }

        public static ScreenManager Instance
        {
            get { return _Instance; }
        }

        public void SetScreenHeightAndWidth(double height, double width)
        {
            SCREEN_HEIGHT = height;
            SCREEN_WIDTH = width;
        }

        public ScreenConfiguration GetScreenConfiguration()
        {
            return _ScreenConfiguration;
        }

        /// <summary>
        /// Replaces the loaded screens with those of a "Compiled Screens" folder: one sub-folder per
        /// screen, each holding Screen.json.
        /// </summary>
        public void LoadScreenConfig(string compiledScreensFolderPath)
        {
            var screens = new List<Screen>();
            foreach (string screenFolderPath in Directory.GetDirectories(compiledScreensFolderPath))
            {
                string screenFilePath = Path.Combine(screenFolderPath, SCREEN_FILE_NAME);
                // A sub-folder without Screen.json is not treated as a screen and is skipped
                // without an error.
                if (!File.Exists(screenFilePath))
                {
                    continue;
                }
                ScreenFile screenFile = JsonConvert.DeserializeObject<ScreenFile>(File.ReadAllText(screenFilePath));
                var screen = new Screen { ScreenId = screenFile.ScreenId, Name = screenFile.Name };
                // Every element of the screen goes into this one layer, in the order the file
                // lists them.
                var layer = new Layer();
                foreach (VisconParameter element in screenFile.Elements)
                {
                    layer.ScreenElements.Add(CreateViscon(element, screen.ScreenId));
                }
                screen.ScreenLayers.Add(layer);
                screens.Add(screen);
            }
            var screenConfiguration = new ScreenConfiguration();
            // Screens are added in ascending id. Because the indexer is used, a repeated id does
            // not throw. OrderBy keeps equal ids in folder order, so the last folder with that id
            // wins.
            foreach (Screen screen in screens.OrderBy(screen => screen.ScreenId))
            {
                screenConfiguration.ScreenCollection[screen.ScreenId] = screen;
            }
            // Assigned only after every file has been read, so an exception while reading leaves
            // the previously loaded screens in place.
            _ScreenConfiguration = screenConfiguration;
        }

        public void ClearScreenConfig()
        {
            _ScreenConfiguration = new ScreenConfiguration();
        }

        /// <summary>
        /// Kept apart, so that only screens with elements load the WPF element types.
        /// </summary>
        private static IRunViscon CreateViscon(VisconParameter element, long screenId)
        {
            return VisconControlIfFaceBase.Create(element, screenId);
        }

        private class ScreenFile
        {
            public long ScreenId { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Starts as an empty list, so a Screen.json without Elements gives a screen with an
            /// empty layer.
            /// </summary>
            public List<VisconParameter> Elements { get; set; } = new List<VisconParameter>();
        }
    }
}

/*
 * Holds game-wide settings as static, assignable fields: object names, z positions, layer names,
 * colors, deck sizes and timings. UIFXComponent passes LOADSCREEN_LAYER to LayerMask.NameToLayer,
 * so that layer name must exist in the project. A private constructor and the eagerly built
 * _instance make the class a singleton, although every field shown is static and needs no
 * instance.
 */
using UnityEngine;

namespace com.fenbenix.td.core
{
    public sealed class Constants
    {
        #region public
        public static string MANAGERS_NAME = "_Managers";
        public static string LIBRARY_NAME = "Library";

        public static float ALL_FADE_Z_POSITION = 1210.0f;
        public static float GUI_Z_POSITION = 0.0f;

        public static float GAME_FADE_Z_POSITION = 1220.0f;

        public static string GUI_LAYER = "GUI";
        public static string LOADSCREEN_LAYER = "LoadScreen";
        public static string ENEMIES_LAYER = "Enemies";
        public static string TILES_LAYER = "Tiles";
        public static string TOWERS_LAYER = "Towers";
        public static string CAMERA_CONTROLLER_LAYER = "CameraController";

        public static Color DOT_COLOR = new Color(0.11f, 0.50f, 0.11f);
        public static Color SLOWDOWN_COLOR = new Color(0.27f, 0.39f, 0.7f);

        public static float SALE_TOWER_PERCENT = 30.0f;
        public static float CARD_HOLD_DELAY = 1.0f;

        /// <summary>
        /// Deck sizes for each card kind, kept as separate counts.
        /// </summary>
        public static int NUM_DECK_TOWERS = 6;
        public static int NUM_DECK_ENCHANTS = 2;
        public static int NUM_DECK_MAGIC = 2;

        public static int TRIGGER_STAY_PERIOD = 10;

        public static string CAMERA_ROTATION = "cameraRotation";

		public static string[] HUD_ELEMENT_NAMES = new [] { "LifeButton", "PrimeButton", "DeckPanel", "CallNextWaveButton", "MenuButton",
        "PauseButton", "SettingsButton", "SpeedButton", "SellButton", "UpgradeButton" };

		public static bool unselectables=false;

        public static float TIMEOUT_CONNECTION = 20.0f;		
        #endregion public

        #region private
        /// <summary>
        /// Built once when the type is initialized, so the instance property always returns the
        /// same object.
        /// </summary>
        private static readonly Constants _instance = new Constants();

        public static Constants instance
        {
            get
            {
                return _instance;
            }
        }

        #region singleton implementation stuff
        private Constants()
        {
        }

        #endregion singleton implementation stuff
        #endregion private
    }
}

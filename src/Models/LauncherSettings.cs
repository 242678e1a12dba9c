using System.Collections.Generic;

namespace ManaRing.Models
{
    /// <summary>
    /// Everything the settings window edits. A plain class with no WPF types, so that
    /// XmlSerializer can save it and the tests can compile it without WPF.
    /// </summary>
    public class LauncherSettings
    {
        public List<LauncherPage> Pages { get; set; } = new List<LauncherPage>();

        public string CenterIconPath { get; set; }

        public bool CenterIconTransparentBackground { get; set; }

        public bool ShowOperationGuide { get; set; }

        public bool ShowIconNames { get; set; }

        public bool ExecuteTopIconOnInnerClick { get; set; }

        /// <summary>
        /// Index 0–4 of the speed slider; 2 is "標準".
        /// </summary>
        public int RingRotationSpeedLevel { get; set; } = 2;

        /// <summary>
        /// Must be one of the warm-up combo's Tag values, or the combo shows nothing selected.
        /// </summary>
        public int LauncherWarmupDurationMs { get; set; } = 0;

        /// <summary>
        /// Win32 hotkey modifier bits (0x0001 Alt, 0x0002 Ctrl, 0x0004 Shift). The default is
        /// Ctrl+Alt, because the dialog refuses OK for a hotkey without a modifier.
        /// </summary>
        public uint HotKeyModifiers { get; set; } = 0x0003u;

        /// <summary>
        /// Windows virtual-key code; the default 32 is Space, an entry of the dialog's key list.
        /// </summary>
        public uint HotKeyKey { get; set; } = 32;

        public MouseGestureType MouseGesture { get; set; }

        /// <summary>
        /// The three gesture levels index MouseGestureThresholds, 0–4; 2 is the middle value.
        /// </summary>
        public int RotationLevel { get; set; } = 2;

        public int DurationLevel { get; set; } = 2;

        public int EdgeDistanceLevel { get; set; } = 2;
    }
}

namespace ManaRing.Models
{
    public class LauncherItem
    {
        public string Name { get; set; }

        /// <summary>
        /// The file or folder that the item starts.
        /// </summary>
        public string FilePath { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// An image file shown instead of the target's shell icon; empty uses the shell icon.
        /// </summary>
        public string IconPath { get; set; }

        public bool TransparentBackground { get; set; }
    }
}

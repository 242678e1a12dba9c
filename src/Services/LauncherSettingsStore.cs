using ManaRing.Models;
using System;
using System.IO;
using System.Xml.Serialization;

namespace ManaRing.Services
{
    /// <summary>
    /// Keeps the LauncherSettings as XML in one file.
    /// </summary>
    public class LauncherSettingsStore
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(LauncherSettings));
        private readonly string _path;

        public LauncherSettingsStore(string path)
        {
            _path = path;
        }

        /// <summary>
        /// A missing file, as on the first start, gives the model's defaults.
        /// </summary>
        public LauncherSettings Load()
        {
            if (!File.Exists(_path)) return new LauncherSettings();
            using (var stream = File.OpenRead(_path))
            {
                return (LauncherSettings)Serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Returns false when the folder or file can't be written, so the caller can keep the
        /// settings window open with the edits.
        /// </summary>
        public bool Save(LauncherSettings settings)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                using (var stream = File.Create(_path))
                {
                    Serializer.Serialize(stream, settings);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

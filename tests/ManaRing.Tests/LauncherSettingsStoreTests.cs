/*
 * Exercises the settings store by saving to and loading from a real file under a temporary folder.
 * xUnit creates a new instance for each test, so each test gets its own GUID-named folder, and
 * Dispose removes it afterwards so runs never see leftovers. One test checks that a full round
 * trip keeps every value. The other checks that Save reports failure by returning false.
 */
using ManaRing.Models;
using ManaRing.Services;
using System;
using System.IO;
using Xunit;

namespace ManaRing.Tests
{
    public class LauncherSettingsStoreTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ManaRing.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete also removes the nested ManaRing folder and settings file. It
            // is skipped when a test never created the folder.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void SaveThenLoadGivesTheSameSettings()
        {
            // Every property is set, including hotkey codes and an enum gesture, so the comparison
            // covers each settings field.
            var settings = new LauncherSettings
            {
                CenterIconPath = @"%USERPROFILE%\center.png",
                CenterIconTransparentBackground = true,
                ShowOperationGuide = true,
                ShowIconNames = true,
                ExecuteTopIconOnInnerClick = true,
                RingRotationSpeedLevel = 4,
                LauncherWarmupDurationMs = 300,
                HotKeyModifiers = 0x0006u,
                HotKeyKey = 0x70,
                MouseGesture = MouseGestureType.RotateCounterClockwise,
                RotationLevel = 0,
                DurationLevel = 1,
                EdgeDistanceLevel = 3
            };
            // Two pages of two items each cover nested lists. TransparentBackground is true only
            // for item 1, so both values get stored.
            for (var p = 0; p < 2; p++)
            {
                // The Japanese names check that non-ASCII text survives the round trip.
                var page = new LauncherPage { Name = "ページ" + p };
                for (var i = 0; i < 2; i++)
                {
                    page.Items.Add(new LauncherItem
                    {
                        Name = "アイテム" + p + i,
                        FilePath = @"C:\Tools\tool" + p + i + ".exe",
                        Arguments = "--page " + p + " --item " + i,
                        WorkingDirectory = @"C:\Work\" + p + i,
                        IconPath = @"C:\Icons\icon" + p + i + ".png",
                        TransparentBackground = i == 1
                    });
                }
                settings.Pages.Add(page);
            }
            // The folder doesn't exist yet: Save must create it.
            var store = new LauncherSettingsStore(Path.Combine(_folder, "ManaRing", "settings.xml"));

            Assert.True(store.Save(settings));
            var loaded = store.Load();

            // Equivalent compares structurally, descending into the pages and their items, so list
            // order and every nested value must match.
            Assert.Equivalent(settings, loaded, strict: true);
        }

        [Fact]
        public void SaveReturnsFalseWhenTheFileCannotBeWritten()
        {
            // The settings path names an existing folder, so no file can be created there.
            Directory.CreateDirectory(_folder);
            var store = new LauncherSettingsStore(_folder);

            Assert.False(store.Save(new LauncherSettings()));
        }
    }
}

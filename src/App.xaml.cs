using ManaRing.Services;
using ManaRing.Views;
using System;
using System.IO;
using System.Windows;

namespace ManaRing
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var store = new LauncherSettingsStore(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ManaRing", "settings.xml"));
            var window = new SettingsWindow(store.Load());
            // OK saves through ApplyRequested; a failed save returns false, which keeps the dialog
            // open with the edits. Cancel saves nothing.
            window.ApplyRequested = settings =>
            {
                if (store.Save(settings)) return true;
                MessageBox.Show(window, "設定を保存できませんでした。", "ManaRing", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            };
            window.ShowDialog();
            Shutdown();
        }
    }
}

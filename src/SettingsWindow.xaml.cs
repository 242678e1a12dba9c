/*
 * Lets the user edit a private deep copy of the launcher settings and hands that copy back when
 * confirmed. The constructor clones the incoming settings and then fills every control from the
 * copy. Change handlers write each user edit straight back into the copy. The _updating flag
 * silences those handlers while code is filling controls, so refreshing the display never writes
 * stale values back. Pages and items are edited through two linked lists: choosing a page reloads
 * the item list, and choosing an item reloads the item fields. OK validates, runs the
 * ApplyRequested callback while the window stays locked, and closes only if that callback accepts.
 */
using ManaRing.Models;
using ManaRing.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Forms = System.Windows.Forms;

namespace ManaRing.Views
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// The working copy made by CloneSettings. Every handler edits this object, never the
        /// settings passed to the constructor, so Cancel leaves the caller's object untouched. It
        /// is still null while InitializeComponent runs, which is why many handlers check it for
        /// null.
        /// </summary>
        private readonly LauncherSettings _editing;
        /// <summary>
        /// Set while code assigns control values, so that the change events those assignments raise
        /// are ignored and not treated as user edits.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// True from OK's validation until the callback finishes. OnClosing refuses to close while
        /// it is set, and drag and drop is rejected.
        /// </summary>
        private bool _applying;

        /// <summary>
        /// Returns the working copy itself, not another clone, so later edits through this window
        /// would show up in it.
        /// </summary>
        public LauncherSettings Result => _editing;

        /// <summary>
        /// Called with the working copy when OK is pressed. Returning false keeps the window open;
        /// leaving it null lets OK close the window without a callback.
        /// </summary>
        public Func<LauncherSettings, bool> ApplyRequested { get; set; }

        /// <summary>
        /// Null when nothing is selected or the list is empty, because of the as-cast.
        /// </summary>
        private LauncherPage SelectedPage => PagesList.SelectedItem as LauncherPage;

        private LauncherItem SelectedItem => ItemsList.SelectedItem as LauncherItem;

        public SettingsWindow(LauncherSettings settings)
        {
            InitializeComponent();
            // Cloned after InitializeComponent and before any control is filled. Each Update...
            // call below depends on _editing already being set.
            _editing = CloneSettings(settings);
            RefreshPages(0);
            UpdateCenterIconFields();
            // These three are set without the _updating guard. Their handlers only copy the same
            // value back into _editing, so no harm follows.
            ShowOperationGuideCheckBox.IsChecked = _editing.ShowOperationGuide;
            ShowIconNamesCheckBox.IsChecked = _editing.ShowIconNames;
            ExecuteTopIconOnInnerClickCheckBox.IsChecked = _editing.ExecuteTopIconOnInnerClick;
            InitializeHotKeyKeys();
            UpdateHotKeyFields();
            UpdateMouseGestureFields();
            UpdateRingRotationSpeedFields();
            UpdateLauncherWarmupDurationFields();
        }

        /// <summary>
        /// Copies every scalar setting and builds new page and item objects, so editing the lists
        /// here cannot change the source's lists. A property added to LauncherSettings,
        /// LauncherPage or LauncherItem must also be added here, or it is lost when the dialog is
        /// confirmed.
        /// </summary>
        private static LauncherSettings CloneSettings(LauncherSettings source)
        {
            var result = new LauncherSettings
            {
                CenterIconPath = source.CenterIconPath,
                CenterIconTransparentBackground = source.CenterIconTransparentBackground,
                ShowOperationGuide = source.ShowOperationGuide,
                ShowIconNames = source.ShowIconNames,
                ExecuteTopIconOnInnerClick = source.ExecuteTopIconOnInnerClick,
                RingRotationSpeedLevel = source.RingRotationSpeedLevel,
                LauncherWarmupDurationMs = source.LauncherWarmupDurationMs,
                HotKeyModifiers = source.HotKeyModifiers,
                HotKeyKey = source.HotKeyKey,
                MouseGesture = source.MouseGesture,
                RotationLevel = source.RotationLevel,
                DurationLevel = source.DurationLevel,
                EdgeDistanceLevel = source.EdgeDistanceLevel
            };
            foreach (var page in source.Pages)
            {
                var copy = new LauncherPage { Name = page.Name };
                foreach (var item in page.Items)
                {
                    copy.Items.Add(new LauncherItem
                    {
                        Name = item.Name,
                        FilePath = item.FilePath,
                        Arguments = item.Arguments,
                        WorkingDirectory = item.WorkingDirectory,
                        IconPath = item.IconPath,
                        TransparentBackground = item.TransparentBackground
                    });
                }
                result.Pages.Add(copy);
            }
            return result;
        }

        private void InitializeHotKeyKeys()
        {
            var keys = new List<KeyValuePair<string, uint>>();
            keys.Add(new KeyValuePair<string, uint>("Space", 32));
            // A to Z: each code, cast to char, gives its own label, so 0x41 shows as "A".
            for (var key = 0x41u; key <= 0x5au; key++) keys.Add(new KeyValuePair<string, uint>(((char)key).ToString(), key));
            for (var key = 0x30u; key <= 0x39u; key++) keys.Add(new KeyValuePair<string, uint>(((char)key).ToString(), key));
            // Labels F1 to F12: 0x70 gives "F" + (0 + 1) = "F1", and 0x7b gives "F12".
            for (var key = 0x70u; key <= 0x7bu; key++) keys.Add(new KeyValuePair<string, uint>("F" + (key - 0x70 + 1), key));
            // Items are key/value pairs, so SelectedValue is the uint code. HotKey_Changed and
            // UpdateHotKeyFields depend on that.
            HotKeyKeyComboBox.ItemsSource = keys;
        }

        private void UpdateHotKeyFields()
        {
            _updating = true;
            // Ctrl, Alt and Shift each map to one bit of HotKeyModifiers: Ctrl 0x0002, Alt 0x0001,
            // Shift 0x0004. HotKey_Changed must use the same bits.
            HotKeyCtrlCheckBox.IsChecked = (_editing.HotKeyModifiers & 0x0002u) != 0;
            HotKeyAltCheckBox.IsChecked = (_editing.HotKeyModifiers & 0x0001u) != 0;
            HotKeyShiftCheckBox.IsChecked = (_editing.HotKeyModifiers & 0x0004u) != 0;
            HotKeyKeyComboBox.SelectedValue = _editing.HotKeyKey;
            _updating = false;
        }

        private void HotKey_Changed(object sender, RoutedEventArgs e)
        {
            // The control null checks cover events raised during InitializeComponent, before later
            // controls exist.
            if (_editing == null || _updating || HotKeyCtrlCheckBox == null || HotKeyAltCheckBox == null || HotKeyShiftCheckBox == null || HotKeyKeyComboBox == null) return;
            // Rebuilds the whole modifier mask from the three boxes, so clearing every box stores
            // 0. Ok_Click rejects that value.
            var modifiers = 0u;
            if (HotKeyCtrlCheckBox.IsChecked == true) modifiers |= 0x0002u;
            if (HotKeyAltCheckBox.IsChecked == true) modifiers |= 0x0001u;
            if (HotKeyShiftCheckBox.IsChecked == true) modifiers |= 0x0004u;
            _editing.HotKeyModifiers = modifiers;
            // The key is only replaced when the combo holds a uint, so an empty selection keeps
            // the previous key.
            if (HotKeyKeyComboBox.SelectedValue is uint key) _editing.HotKeyKey = key;
        }

        private void UpdateRingRotationSpeedFields()
        {
            _updating = true;
            RingRotationSpeedSlider.Value = _editing.RingRotationSpeedLevel;
            _updating = false;
            // Called after the flag is cleared because it only changes a label and never writes
            // into the settings.
            UpdateRingRotationSpeedValue();
        }

        private void UpdateRingRotationSpeedValue()
        {
            var labels = new[] { "非常に遅い", "遅い", "標準", "速い", "非常に速い" };
            // The slider value is used directly as an index into these five labels. It must stay
            // between 0 and 4, or this line throws.
            RingRotationSpeedValueText.Text = labels[(int)RingRotationSpeedSlider.Value];
        }

        private void RingRotationSpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged during InitializeComponent, before the label
            // exists.
            if (RingRotationSpeedSlider == null || RingRotationSpeedValueText == null) return;
            if (_editing == null || _updating) return;
            _editing.RingRotationSpeedLevel = (int)RingRotationSpeedSlider.Value;
            UpdateRingRotationSpeedValue();
        }

        private void UpdateLauncherWarmupDurationFields()
        {
            _updating = true;
            foreach (ComboBoxItem item in LauncherWarmupDurationComboBox.Items)
            {
                int ms;
                // Each ComboBoxItem carries its duration in milliseconds as a string Tag. If no
                // Tag equals the stored value, the selection is left as it was.
                if (int.TryParse(item.Tag as string, out ms) && ms == _editing.LauncherWarmupDurationMs)
                {
                    LauncherWarmupDurationComboBox.SelectedItem = item;
                    break;
                }
            }
            _updating = false;
        }

        private void LauncherWarmupDurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_editing == null || _updating) return;
            var item = LauncherWarmupDurationComboBox.SelectedItem as ComboBoxItem;
            int ms;
            // Items whose Tag does not parse as an int are ignored, and the previous duration is
            // kept.
            if (item != null && int.TryParse(item.Tag as string, out ms))
                _editing.LauncherWarmupDurationMs = ms;
        }

        private void UpdateMouseGestureFields()
        {
            _updating = true;
            // The combo's item order must match the MouseGestureType values, because the index and
            // the enum are converted directly, here and in the selection handler.
            MouseGestureComboBox.SelectedIndex = (int)_editing.MouseGesture;
            RotationSlider.Value = _editing.RotationLevel;
            DurationSlider.Value = _editing.DurationLevel;
            EdgeDistanceSlider.Value = _editing.EdgeDistanceLevel;
            _updating = false;
            UpdateMouseGestureValues();
            UpdateMouseGesturePanels();
        }

        private void UpdateMouseGestureValues()
        {
            // Each slider value is an index into the matching MouseGestureThresholds array, so
            // each slider's range must fit inside its array.
            RotationValueText.Text = MouseGestureThresholds.Angles[(int)RotationSlider.Value] + "°";
            DurationValueText.Text = MouseGestureThresholds.Durations[(int)DurationSlider.Value] + "ms";
            EdgeDistanceValueText.Text = MouseGestureThresholds.EdgeDistances[(int)EdgeDistanceSlider.Value] + "px";
        }

        private void UpdateMouseGesturePanels()
        {
            // Index 1 or 2 shows the rotation panel and index 3 shows the screen-edge panel. Any
            // other index hides both.
            var rotation = MouseGestureComboBox.SelectedIndex == 1 || MouseGestureComboBox.SelectedIndex == 2;
            RotationSettingsPanel.Visibility = rotation ? Visibility.Visible : Visibility.Collapsed;
            ScreenEdgeSettingsPanel.Visibility = MouseGestureComboBox.SelectedIndex == 3 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MouseGestureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_editing == null || _updating) return;
            _editing.MouseGesture = (MouseGestureType)MouseGestureComboBox.SelectedIndex;
            UpdateMouseGesturePanels();
        }

        private void MouseGestureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RotationSlider == null || DurationSlider == null || EdgeDistanceSlider == null) return;
            if (_editing == null || _updating) return;
            // All three levels are stored whichever slider moved, because this one handler serves
            // every gesture slider.
            _editing.RotationLevel = (int)RotationSlider.Value;
            _editing.DurationLevel = (int)DurationSlider.Value;
            _editing.EdgeDistanceLevel = (int)EdgeDistanceSlider.Value;
            UpdateMouseGestureValues();
        }

        private void RefreshPages(int index)
        {
            // Clearing ItemsSource first forces the list to rebind and drops the old selection.
            // The SelectedIndex set that follows then raises SelectionChanged, which reloads the
            // page name and items.
            PagesList.ItemsSource = null;
            PagesList.ItemsSource = _editing.Pages;
            // The index is clamped to the list. For example, after removing page 1 of 2,
            // RefreshPages(1) selects min(1, 0) = 0.
            if (_editing.Pages.Count > 0) PagesList.SelectedIndex = Math.Max(0, Math.Min(index, _editing.Pages.Count - 1));
            else
            {
                // With no pages there is no selection to raise an event, so the fields and the
                // item list are cleared directly.
                UpdatePageFields();
                RefreshItems(0);
            }
        }

        private void RefreshItems(int index)
        {
            ItemsList.ItemsSource = null;
            if (SelectedPage != null)
            {
                ItemsList.ItemsSource = SelectedPage.Items;
                // With items present, the SelectionChanged raised here loads the fields. With
                // none, UpdateItemFields is called directly so the old item's values do not stay
                // on screen.
                if (SelectedPage.Items.Count > 0) ItemsList.SelectedIndex = Math.Max(0, Math.Min(index, SelectedPage.Items.Count - 1));
                else UpdateItemFields();
            }
            else UpdateItemFields();
        }

        private void PagesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePageFields();
            // Any page change selects that page's first item, because the item list is rebuilt
            // from scratch.
            RefreshItems(0);
        }

        private void ItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateItemFields();
        }

        private void UpdatePageFields()
        {
            _updating = true;
            // Guarded, because otherwise PageNameBox_TextChanged would copy this text into the
            // page being displayed.
            PageNameBox.Text = SelectedPage == null ? "" : SelectedPage.Name;
            _updating = false;
        }

        private void UpdateItemFields()
        {
            // Guard needed here: each text box assignment raises ItemField_TextChanged, which
            // copies all the item boxes into the item. Without it, setting ItemNameBox first would
            // write the previous item's paths and arguments into the newly selected item.
            _updating = true;
            var item = SelectedItem;
            ItemNameBox.Text = item == null ? "" : item.Name;
            FilePathBox.Text = item == null ? "" : item.FilePath;
            ArgumentsBox.Text = item == null ? "" : item.Arguments;
            WorkingDirectoryBox.Text = item == null ? "" : item.WorkingDirectory;
            IconPathBox.Text = item == null ? "" : item.IconPath;
            TransparentBackgroundCheckBox.IsChecked = item != null && item.TransparentBackground;
            // The preview is built from the stored item values, not the text boxes.
            IconPreview.Source = item == null ? null : LauncherIconLoader.Load(item.FilePath, item.IconPath, item.TransparentBackground);
            _updating = false;
        }

        private void UpdateCenterIconFields()
        {
            _updating = true;
            CenterIconPathBox.Text = _editing.CenterIconPath;
            CenterIconTransparentBackgroundCheckBox.IsChecked = _editing.CenterIconTransparentBackground;
            // The center icon is loaded from its icon path alone; no file path is passed.
            CenterIconPreview.Source = LauncherIconLoader.Load(null, _editing.CenterIconPath, _editing.CenterIconTransparentBackground);
            _updating = false;
        }

        private void CenterIconPathBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // No _editing null check is needed here, because the flag check alone stops the write
            // during UpdateCenterIconFields.
            if (_updating) return;
            _editing.CenterIconPath = CenterIconPathBox.Text;
            CenterIconPreview.Source = LauncherIconLoader.Load(null, _editing.CenterIconPath, _editing.CenterIconTransparentBackground);
        }

        private void CenterIconTransparentBackground_Changed(object sender, RoutedEventArgs e)
        {
            if (_updating || _editing == null) return;
            _editing.CenterIconTransparentBackground = CenterIconTransparentBackgroundCheckBox.IsChecked == true;
            CenterIconPreview.Source = LauncherIconLoader.Load(null, _editing.CenterIconPath, _editing.CenterIconTransparentBackground);
        }

        private void ShowOperationGuide_Changed(object sender, RoutedEventArgs e)
        {
            if (_editing == null) return;
            _editing.ShowOperationGuide = ShowOperationGuideCheckBox.IsChecked == true;
        }

        private void ShowIconNames_Changed(object sender, RoutedEventArgs e)
        {
            if (_editing == null) return;
            _editing.ShowIconNames = ShowIconNamesCheckBox.IsChecked == true;
        }

        private void ExecuteTopIconOnInnerClick_Changed(object sender, RoutedEventArgs e)
        {
            if (_editing == null) return;
            _editing.ExecuteTopIconOnInnerClick = ExecuteTopIconOnInnerClickCheckBox.IsChecked == true;
        }

        private void PageNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating || SelectedPage == null) return;
            // The list draws page names from the page objects, so it is refreshed to show the new
            // name.
            SelectedPage.Name = PageNameBox.Text;
            PagesList.Items.Refresh();
        }

        private void ItemField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any of the item boxes stores all their fields at once. Only a name edit redraws the
            // list, and only a file or icon path edit reloads the preview.
            if (_updating || SelectedItem == null) return;
            SelectedItem.Name = ItemNameBox.Text;
            SelectedItem.FilePath = FilePathBox.Text;
            SelectedItem.Arguments = ArgumentsBox.Text;
            SelectedItem.WorkingDirectory = WorkingDirectoryBox.Text;
            SelectedItem.IconPath = IconPathBox.Text;
            if (sender == ItemNameBox) ItemsList.Items.Refresh();
            else if (sender == FilePathBox || sender == IconPathBox) IconPreview.Source = LauncherIconLoader.Load(SelectedItem.FilePath, SelectedItem.IconPath, SelectedItem.TransparentBackground);
        }

        private void TransparentBackground_Changed(object sender, RoutedEventArgs e)
        {
            if (_updating || SelectedItem == null) return;
            // The checkbox is handled apart from the text boxes, so toggling it only stores this
            // flag and reloads the preview.
            SelectedItem.TransparentBackground = TransparentBackgroundCheckBox.IsChecked == true;
            IconPreview.Source = LauncherIconLoader.Load(SelectedItem.FilePath, SelectedItem.IconPath, SelectedItem.TransparentBackground);
        }

        private void AddPage_Click(object sender, RoutedEventArgs e)
        {
            // At most two pages. The new page is selected, which clears the item fields because it
            // has no items.
            if (_editing.Pages.Count >= 2)
            {
                MessageBox.Show("ページは最大2個までです。");
                return;
            }
            _editing.Pages.Add(new LauncherPage { Name = "新しいページ" });
            RefreshPages(_editing.Pages.Count - 1);
        }

        private void RemovePage_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPage == null) return;
            // At least one page must remain, so the last page cannot be removed.
            if (_editing.Pages.Count <= 1)
            {
                MessageBox.Show("ページは最低1つ必要です。");
                return;
            }
            var index = PagesList.SelectedIndex;
            _editing.Pages.RemoveAt(index);
            // Reselects the same position, which now holds the next page, or the previous page if
            // the last one was removed.
            RefreshPages(index);
        }

        private void UpPage_Click(object sender, RoutedEventArgs e)
        {
            MovePage(-1);
        }

        private void DownPage_Click(object sender, RoutedEventArgs e)
        {
            MovePage(1);
        }

        private void MovePage(int delta)
        {
            var index = PagesList.SelectedIndex;
            var target = index + delta;
            // Moves past either end are ignored. For example, index 0 with delta -1 gives target
            // -1, and the method returns.
            if (index < 0 || target < 0 || target >= _editing.Pages.Count) return;
            var page = _editing.Pages[index];
            _editing.Pages.RemoveAt(index);
            // Remove and insert at target swap the page with its neighbour, because delta is
            // always 1 or -1.
            _editing.Pages.Insert(target, page);
            RefreshPages(target);
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPage == null) return;
            // At most two items per page. Removing items has no lower limit, so a page may end up
            // empty.
            if (SelectedPage.Items.Count >= 2)
            {
                MessageBox.Show("アイテムは1ページ最大2個までです。");
                return;
            }
            SelectedPage.Items.Add(new LauncherItem { Name = "新しいアイテム" });
            RefreshItems(SelectedPage.Items.Count - 1);
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            // SelectedPage is not checked here. A selected item implies its page is selected,
            // because the item list only shows the selected page's items.
            if (SelectedItem == null) return;
            var index = ItemsList.SelectedIndex;
            SelectedPage.Items.RemoveAt(index);
            RefreshItems(index);
        }

        private void UpItem_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(-1);
        }

        private void DownItem_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(1);
        }

        private void MoveItem(int delta)
        {
            if (SelectedPage == null) return;
            var index = ItemsList.SelectedIndex;
            var target = index + delta;
            if (index < 0 || target < 0 || target >= SelectedPage.Items.Count) return;
            var item = SelectedPage.Items[index];
            SelectedPage.Items.RemoveAt(index);
            SelectedPage.Items.Insert(target, item);
            // Keeps the moved item selected at its new position.
            RefreshItems(target);
        }

        private string SelectFolder(string description, string path)
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = true;
                // The current text may hold environment variables. They are expanded only to
                // preselect an existing folder; the chosen path is returned as the dialog gives
                // it.
                var expanded = Environment.ExpandEnvironmentVariables(path);
                if (Directory.Exists(expanded)) dialog.SelectedPath = expanded;
                // Returns null when the dialog is cancelled, so callers leave their text box as it
                // was.
                return dialog.ShowDialog() == Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private void BrowseWorkingDirectory_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null) return;
            var folder = SelectFolder("作業フォルダーを選択してください。", WorkingDirectoryBox.Text);
            // Setting the text box, not the item, lets ItemField_TextChanged store the value along
            // with the other fields.
            if (folder != null) WorkingDirectoryBox.Text = folder;
        }

        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null) return;
            var folder = SelectFolder("起動するフォルダーを選択してください。", FilePathBox.Text);
            if (folder != null) FilePathBox.Text = folder;
        }

        private void BrowseTarget_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null) return;
            var button = (Button)sender;
            // Opens the button's own context menu on a left click, anchored to the button.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        private void BrowseFile_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null) return;
            var dialog = new OpenFileDialog
            {
                Filter = "実行ファイル|*.exe;*.lnk;*.bat;*.cmd|すべてのファイル|*.*"
            };
            // Assigning FilePathBox.Text raises ItemField_TextChanged, which stores the path and
            // reloads the preview.
            if (dialog.ShowDialog(this) == true) FilePathBox.Text = dialog.FileName;
        }

        private string SelectIconFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "画像ファイル|*.png;*.ico;*.jpg;*.jpeg;*.bmp|すべてのファイル|*.*"
            };
            // Shared by the item and center icon buttons; null means the user cancelled.
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        private void BrowseIcon_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null) return;
            var path = SelectIconFile();
            if (path != null) IconPathBox.Text = path;
        }

        private void ClearIcon_Click(object sender, RoutedEventArgs e)
        {
            // Clearing through the text box stores an empty icon path in the item, by the same
            // TextChanged route as typing.
            if (SelectedItem != null) IconPathBox.Text = "";
        }

        private void BrowseCenterIcon_Click(object sender, RoutedEventArgs e)
        {
            var path = SelectIconFile();
            if (path != null) CenterIconPathBox.Text = path;
        }

        private void ClearCenterIcon_Click(object sender, RoutedEventArgs e)
        {
            CenterIconPathBox.Text = "";
        }

        private string GetDroppedPath(IDataObject data)
        {
            if (!data.GetDataPresent(DataFormats.FileDrop)) return null;
            var paths = data.GetData(DataFormats.FileDrop) as string[];
            // Only a drop of exactly one file or folder yields a path. A drop of several paths is
            // refused as a whole.
            if (paths == null || paths.Length != 1) return null;
            return paths[0];
        }

        private bool IsIconFile(string path)
        {
            // Compares lower-cased extensions, so ".PNG" is accepted. A path without an extension
            // gives an empty string and fails.
            var extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == ".png" || extension == ".ico" || extension == ".jpg" || extension == ".jpeg" || extension == ".bmp";
        }

        private bool CanDropPath(TextBox textBox, string path)
        {
            if (_applying || string.IsNullOrEmpty(path)) return false;
            // MaxLength 0, the default, means no limit.
            if (textBox.MaxLength > 0 && path.Length > textBox.MaxLength) return false;
            // Every item box needs a selected item to write into. Only the center icon box works
            // without one.
            if (textBox != CenterIconPathBox && SelectedItem == null) return false;
            // The file path box accepts any path, whether file or folder.
            if (textBox == FilePathBox) return true;
            // Paths starting with two backslashes pass here without a disk check.
            // PathBox_PreviewDrop checks Directory.Exists before it accepts the drop.
            if (textBox == WorkingDirectoryBox) return path.StartsWith("\\\\") || Directory.Exists(path);
            // The icon boxes are checked by extension only here. The drop handler also requires
            // the file to exist.
            if (textBox == IconPathBox || textBox == CenterIconPathBox) return IsIconFile(path);
            return false;
        }

        private void PathBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            var textBox = (TextBox)sender;
            var path = GetDroppedPath(e.Data);

            if (CanDropPath(textBox, path)) e.Effects = DragDropEffects.Copy;
            else e.Effects = DragDropEffects.None;
            // Marked handled on every drag-over, so the text box's own drag handling cannot
            // replace the effect chosen here.
            e.Handled = true;
        }

        private void PathBox_PreviewDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // The default effect is None, so every early return below reports a refused drop. Copy
            // is set only once the text is stored.
            e.Effects = DragDropEffects.None;

            var textBox = (TextBox)sender;
            var path = GetDroppedPath(e.Data);
            if (!CanDropPath(textBox, path)) return;

            if (textBox == WorkingDirectoryBox && !Directory.Exists(path)) return;
            if ((textBox == IconPathBox || textBox == CenterIconPathBox) && !File.Exists(path)) return;

            // Goes through the Text property so the usual TextChanged handlers save the value and
            // reload the preview.
            textBox.Text = path;
            e.Effects = DragDropEffects.Copy;
        }

        private async void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (_applying) return;
            // Both checks run before _applying is set, so a rejected OK leaves the window fully
            // usable.
            if (_editing.Pages.Count == 0)
            {
                MessageBox.Show("ページを1つ以上追加してください。");
                return;
            }
            if (_editing.HotKeyModifiers == 0)
            {
                MessageBox.Show("ホットキーの修飾キーを1つ以上選択してください。");
                return;
            }
            _applying = true;
            ApplyingStatusText.Visibility = Visibility.Visible;
            OkButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            try
            {
                // Yields at background priority so the status text and the disabled buttons render
                // before the callback, which may take a while, blocks the UI thread.
                await Dispatcher.Yield(DispatcherPriority.Background);
                // A false result returns early. The finally block then re-enables the buttons and
                // the user can keep editing.
                if (ApplyRequested != null && !ApplyRequested(_editing)) return;
                // Cleared before DialogResult is set, because setting DialogResult closes the
                // window, and OnClosing would cancel the close while _applying is true.
                _applying = false;
                DialogResult = true;
            }
            finally
            {
                _applying = false;
                ApplyingStatusText.Visibility = Visibility.Collapsed;
                OkButton.IsEnabled = true;
                CancelButton.IsEnabled = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Blocks every way of closing while the callback runs, including the title-bar button.
            if (_applying) e.Cancel = true;
            base.OnClosing(e);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window with a false result. The working copy is simply not applied.
            DialogResult = false;
        }
    }
}

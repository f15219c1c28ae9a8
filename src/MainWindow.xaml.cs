/*
 * Implements the main window of a batch file renamer, where the user loads files and the window
 * computes each new name live from the enabled rules. Added files become items in an observable
 * list bound to the list view, and every rule or file change triggers ApplyAllRules, which
 * rebuilds each preview from the item's original name. Renaming moves the files on disk and
 * records each move so one undo can reverse the last run. The window also keeps a persisted
 * language and theme, a four-language string table, and a background version check that can show
 * an update banner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Http;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using FileRenamerWPF.Models;

namespace FileRenamerWPF;

public partial class MainWindow : Window
{
    /// <summary>
    /// Shown as the version label and compared with the remote version string through
    /// System.Version, so it must stay in a format Version.TryParse accepts.
    /// </summary>
    private const string AppVersion = "1.2.6";
    /// <summary>
    /// Name of the folder under the roaming application data folder that holds both lang.dat and
    /// settings.dat.
    /// </summary>
    private const string AppDataDir = "FileRenamer";

    /// <summary>
    /// Read from settings.dat by LoadSettings, flipped by the theme button, and written back by
    /// SaveSettings.
    /// </summary>
    private bool _isDark;
    /// <summary>
    /// Holds one of the LangCodes values as plain text, read at startup and rewritten on each
    /// language switch.
    /// </summary>
    private string LangPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        AppDataDir, "lang.dat");
    /// <summary>
    /// Guard that makes ApplyAllRules return at once when it is re-entered while a pass is still
    /// running.
    /// </summary>
    private bool _applyingRules;
    /// <summary>
    /// Set only once a newer version was found, so ApplyLanguage can re-translate the banner text
    /// after a language switch.
    /// </summary>
    private string? _updateVersion;
    private bool _bannerShown;
    /// <summary>
    /// Accepted values for a saved language; "cz" is the key used for Czech throughout TR and the
    /// language buttons.
    /// </summary>
    private static readonly string[] LangCodes = ["sk", "en", "cz", "de"];
    /// <summary>
    /// One shared client for the update check; a request that exceeds eight seconds throws, and
    /// CheckForUpdateAsync swallows that.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };

    // ── Translations ──────────────────────────────────────────────────────
    private string T(string key) =>
        TR.TryGetValue(_lang, out var t) && t.TryGetValue(key, out var v) ? v :
        TR["en"].TryGetValue(key, out var ev) ? ev : key;

    /// <summary>
    /// Translation tables keyed by language code and then by string key; T tries the current
    /// language, then English, then returns the key itself. Entries with {0} or {1} are passed to
    /// string.Format, so each language must keep the same placeholders as the English entry.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> TR = new()
    {
        ["sk"] = new()
        {
            ["title"]        = "File Renamer",
            ["subtitle"]     = "Hromadné premenovanie súborov s pravidlami, náhľadom a undo",
            ["no_files"]     = "Žiadne súbory",
            ["ready"]        = "{0} súborov — pripravené na premenovanie",
            ["renamed"]      = "Premenovaných {0} súborov",
            ["renamed_err"]  = "Premenovaných {0}, {1} chýb",
            ["undone"]       = "Späť: obnovených {0} súborov",
            ["add_files"]    = "Pridať súbory",
            ["add_folder"]   = "Pridať priečinok",
            ["clear_all"]    = "Vymazať všetko",
            ["undo"]         = "↩ Späť",
            ["rename"]       = "Premenovať súbory",
            ["drop_title"]   = "Presuňte súbory alebo priečinky sem",
            ["drop_sub"]     = "alebo použite tlačidlá Pridať súbory / Pridať priečinok vyššie",
            ["rules_title"]  = "PRAVIDLÁ PREMENOVANIA",
            ["rule_find"]    = "Nájsť & Nahradiť",
            ["lbl_find"]     = "Nájsť:",
            ["lbl_replace"]  = "Nahradiť čím:",
            ["lbl_case_s"]   = "Rozlišovať veľkosť",
            ["rule_prefix"]  = "Prefix / Suffix",
            ["lbl_prefix"]   = "Prefix:",
            ["lbl_suffix"]   = "Suffix (pred príponou):",
            ["rule_counter"] = "Pridať číslovanie",
            ["lbl_start"]    = "Štart:",
            ["lbl_digits"]   = "Číslice:",
            ["rule_case"]    = "Zmeniť veľkosť",
            ["case_lower"]   = "malé písmená",
            ["case_upper"]   = "VEĽKÉ PÍSMENÁ",
            ["case_title"]   = "Prvé Písmená Veľké",
            ["rule_date"]    = "Vložiť dátum",
            ["date_prefix"]  = "Prefix (pred názvom)",
            ["date_suffix"]  = "Suffix (za názvom)",
            ["date_format"]  = "Formát: RRRR-MM-DD",
            ["col_orig"]     = "Pôvodný názov",
            ["col_new"]      = "Nový názov",
            ["col_status"]   = "Stav",
            ["folder_lbl"]   = "📁 {0}",
            ["rule_remove"]  = "Odstrániť znaky",
            ["lbl_rem_start"]= "Od začiatku:",
            ["lbl_rem_end"]  = "Od konca:",
            ["donate"]       = "♥ Podporte vývoj",
            ["update_msg"]      = "↑ Dostupná nová verzia v{0}  —",
            ["update_download"] = "Stiahnuť ↗",
        },
        ["en"] = new()
        {
            ["title"]        = "File Renamer",
            ["subtitle"]     = "Batch rename files with rules, preview, and undo",
            ["no_files"]     = "No files loaded",
            ["ready"]        = "{0} file(s) — ready to rename",
            ["renamed"]      = "Renamed {0} files",
            ["renamed_err"]  = "Renamed {0}, {1} failed",
            ["undone"]       = "Undone: restored {0} files",
            ["add_files"]    = "Add Files",
            ["add_folder"]   = "Add Folder",
            ["clear_all"]    = "Clear All",
            ["undo"]         = "↩ Undo",
            ["rename"]       = "Rename Files",
            ["drop_title"]   = "Drop files or folders here",
            ["drop_sub"]     = "or use Add Files / Add Folder buttons above",
            ["rules_title"]  = "RENAME RULES",
            ["rule_find"]    = "Find & Replace",
            ["lbl_find"]     = "Find:",
            ["lbl_replace"]  = "Replace with:",
            ["lbl_case_s"]   = "Case sensitive",
            ["rule_prefix"]  = "Prefix / Suffix",
            ["lbl_prefix"]   = "Prefix:",
            ["lbl_suffix"]   = "Suffix (before ext):",
            ["rule_counter"] = "Add Counter",
            ["lbl_start"]    = "Start:",
            ["lbl_digits"]   = "Digits:",
            ["rule_case"]    = "Change Case",
            ["case_lower"]   = "lowercase",
            ["case_upper"]   = "UPPERCASE",
            ["case_title"]   = "Title Case",
            ["rule_date"]    = "Insert Date",
            ["date_prefix"]  = "Prefix (before name)",
            ["date_suffix"]  = "Suffix (after name)",
            ["date_format"]  = "Format: YYYY-MM-DD",
            ["col_orig"]     = "Original Name",
            ["col_new"]      = "New Name",
            ["col_status"]   = "Status",
            ["folder_lbl"]   = "📁 {0}",
            ["rule_remove"]  = "Remove Characters",
            ["lbl_rem_start"]= "From start:",
            ["lbl_rem_end"]  = "From end:",
            ["donate"]       = "♥ Support us",
            ["update_msg"]      = "↑ New version v{0} available  —",
            ["update_download"] = "Download ↗",
        },
        ["cz"] = new()
        {
            ["title"]        = "File Renamer",
            ["subtitle"]     = "Hromadné přejmenování souborů s pravidly, náhledem a undo",
            ["no_files"]     = "Žádné soubory",
            ["ready"]        = "{0} souborů — připraveno k přejmenování",
            ["renamed"]      = "Přejmenováno {0} souborů",
            ["renamed_err"]  = "Přejmenováno {0}, {1} chyb",
            ["undone"]       = "Zpět: obnoveno {0} souborů",
            ["add_files"]    = "Přidat soubory",
            ["add_folder"]   = "Přidat složku",
            ["clear_all"]    = "Vymazat vše",
            ["undo"]         = "↩ Zpět",
            ["rename"]       = "Přejmenovat soubory",
            ["drop_title"]   = "Přetáhněte soubory nebo složky sem",
            ["drop_sub"]     = "nebo použijte tlačítka Přidat soubory / Přidat složku výše",
            ["rules_title"]  = "PRAVIDLA PŘEJMENOVÁNÍ",
            ["rule_find"]    = "Najít & Nahradit",
            ["lbl_find"]     = "Najít:",
            ["lbl_replace"]  = "Nahradit čím:",
            ["lbl_case_s"]   = "Rozlišovat velikost",
            ["rule_prefix"]  = "Prefix / Suffix",
            ["lbl_prefix"]   = "Prefix:",
            ["lbl_suffix"]   = "Suffix (před příponou):",
            ["rule_counter"] = "Přidat čítač",
            ["lbl_start"]    = "Start:",
            ["lbl_digits"]   = "Číslice:",
            ["rule_case"]    = "Změnit velikost",
            ["case_lower"]   = "malá písmena",
            ["case_upper"]   = "VELKÁ PÍSMENA",
            ["case_title"]   = "První Písmena Velká",
            ["rule_date"]    = "Vložit datum",
            ["date_prefix"]  = "Prefix (před názvem)",
            ["date_suffix"]  = "Suffix (za názvem)",
            ["date_format"]  = "Formát: RRRR-MM-DD",
            ["col_orig"]     = "Původní název",
            ["col_new"]      = "Nový název",
            ["col_status"]   = "Stav",
            ["folder_lbl"]   = "📁 {0}",
            ["rule_remove"]  = "Odebrat znaky",
            ["lbl_rem_start"]= "Od začátku:",
            ["lbl_rem_end"]  = "Od konce:",
            ["donate"]       = "♥ Podpořte vývoj",
            ["update_msg"]      = "↑ Dostupná nová verze v{0}  —",
            ["update_download"] = "Stáhnout ↗",
        },
        ["de"] = new()
        {
            ["title"]        = "File Renamer",
            ["subtitle"]     = "Dateien massenweise umbenennen mit Regeln, Vorschau und Rückgängig",
            ["no_files"]     = "Keine Dateien geladen",
            ["ready"]        = "{0} Datei(en) — bereit zum Umbenennen",
            ["renamed"]      = "{0} Dateien umbenannt",
            ["renamed_err"]  = "{0} umbenannt, {1} fehlgeschlagen",
            ["undone"]       = "Rückgängig: {0} Dateien wiederhergestellt",
            ["add_files"]    = "Dateien hinzufügen",
            ["add_folder"]   = "Ordner hinzufügen",
            ["clear_all"]    = "Alle löschen",
            ["undo"]         = "↩ Rückgängig",
            ["rename"]       = "Dateien umbenennen",
            ["drop_title"]   = "Dateien oder Ordner hier ablegen",
            ["drop_sub"]     = "oder Schaltflächen Dateien / Ordner hinzufügen oben verwenden",
            ["rules_title"]  = "UMBENENNUNGSREGELN",
            ["rule_find"]    = "Suchen & Ersetzen",
            ["lbl_find"]     = "Suchen:",
            ["lbl_replace"]  = "Ersetzen durch:",
            ["lbl_case_s"]   = "Groß-/Kleinschreibung",
            ["rule_prefix"]  = "Präfix / Suffix",
            ["lbl_prefix"]   = "Präfix:",
            ["lbl_suffix"]   = "Suffix (vor Erweiterung):",
            ["rule_counter"] = "Zähler hinzufügen",
            ["lbl_start"]    = "Start:",
            ["lbl_digits"]   = "Stellen:",
            ["rule_case"]    = "Schreibweise ändern",
            ["case_lower"]   = "kleinschreibung",
            ["case_upper"]   = "GROSSSCHREIBUNG",
            ["case_title"]   = "Erste Buchstaben Groß",
            ["rule_date"]    = "Datum einfügen",
            ["date_prefix"]  = "Präfix (vor Name)",
            ["date_suffix"]  = "Suffix (nach Name)",
            ["date_format"]  = "Format: JJJJ-MM-TT",
            ["col_orig"]     = "Originalname",
            ["col_new"]      = "Neuer Name",
            ["col_status"]   = "Status",
            ["folder_lbl"]   = "📁 {0}",
            ["rule_remove"]  = "Zeichen entfernen",
            ["lbl_rem_start"]= "Von Anfang:",
            ["lbl_rem_end"]  = "Von Ende:",
            ["donate"]       = "♥ Unterstützen",
            ["update_msg"]      = "↑ Neue Version v{0} verfügbar  —",
            ["update_download"] = "Herunterladen ↗",
        },
    };

    /// <summary>
    /// Bound to listFiles as its ItemsSource; AddFiles keeps FullPath values unique, and the item
    /// order sets the counter order.
    /// </summary>
    private readonly ObservableCollection<FileRenameItem> _items = [];
    /// <summary>
    /// Pairs of (path after move, path before move) from the most recent rename run only, in the
    /// order the moves happened.
    /// </summary>
    private readonly List<(string New, string Old)> _undoHistory = [];
    private string _selectedFolder = "";
    /// <summary>
    /// Placeholder until the constructor replaces it with the saved or system-derived language.
    /// </summary>
    private string _lang = "sk";

    /// <summary>
    /// Order matters: settings must load before ApplyTheme reads _isDark, and the language must be
    /// set before ApplyLanguage writes the texts.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        // Binding the collection up front means later Add and Clear calls on _items show in the
        // list without further wiring.
        listFiles.ItemsSource = _items;

        _lang = LoadLanguage();
        LoadSettings();
        ApplyTheme();
        ApplyLanguage();
        // Fire-and-forget; the task is discarded because CheckForUpdateAsync catches its own
        // exceptions.
        _ = CheckForUpdateAsync();
    }

    /// <summary>
    /// Downloads a small JSON document, pulls the version string out with a regex, and shows the
    /// banner only when it parses and is greater than AppVersion. Example: remote "1.3.0" against
    /// "1.2.6" shows the banner, while "1.2" parses as lower than 1.2.6 and does not.
    /// </summary>
    private async Task CheckForUpdateAsync()
    {
        try
        {
            var json = await _http.GetStringAsync("https://filerenamer.example/version.json");
            // Matches the first "version" key that has a quoted string value; the JSON is not
            // otherwise parsed.
            var m = Regex.Match(json, @"""version""\s*:\s*""([^""]+)""");
            if (!m.Success) return;
            var latest = m.Groups[1].Value.Trim();
            // Any value that Version.TryParse rejects, such as one with a letter suffix, ends the
            // check with no banner.
            if (Version.TryParse(latest, out var lv)
                && Version.TryParse(AppVersion, out var cv)
                && lv > cv) Dispatcher.Invoke(() => ShowUpdateBanner(latest));
        }
        catch { }
    }

    /// <summary>
    /// Does nothing while the banner is already shown, so repeated calls do not rewrite its texts.
    /// </summary>
    private void ShowUpdateBanner(string version)
    {
        if (_bannerShown) return;
        // Stored before the banner is filled so that a later ApplyLanguage can rebuild the message
        // in the new language.
        _updateVersion = version;
        lblBannerMsg.Text      = string.Format(T("update_msg"), version);
        lblBannerDownload.Text = T("update_download");
        bannerPanel.Visibility = Visibility.Visible;
        _bannerShown = true;
    }

    /// <summary>
    /// Resetting the flag lets ShowUpdateBanner display the banner again if it is called later.
    /// </summary>
    private void HideUpdateBanner()
    {
        bannerPanel.Visibility = Visibility.Collapsed;
        _bannerShown = false;
    }

    private void BtnBannerClose_Click(object sender, RoutedEventArgs e) => HideUpdateBanner();

    /// <summary>
    /// UseShellExecute hands the address to the default browser instead of trying to run it as an
    /// executable.
    /// </summary>
    private void BannerDownload_Click(object sender, MouseButtonEventArgs e) =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://filerenamer.example") { UseShellExecute = true });

    // ── Add Files / Folder ────────────────────────────────────────────────
    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Multiselect = true,
            Title = "Select Files to Rename"
        };
        // ShowDialog returns a nullable bool, so a cancel or a closed dialog (false or null) both
        // leave the list unchanged.
        if (dlg.ShowDialog() != true) return;
        AddFiles(dlg.FileNames);
    }

    private void BtnAddFolder_Click(object sender, RoutedEventArgs e)
    {
        // The folder picker comes from Windows Forms and is disposed at the end of the method
        // through the using declaration.
        using var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = "Select Folder" };
        if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

        // Remembered so ApplyLanguage can restore the folder bar; later drops or file picks do not
        // change it.
        _selectedFolder = dlg.SelectedPath;
        lblFolder.Text = _selectedFolder;
        folderBar.Visibility = Visibility.Visible;

        // Only files directly in the chosen folder are added; subfolders are not searched.
        var files = Directory.GetFiles(dlg.SelectedPath, "*.*", SearchOption.TopDirectoryOnly);
        AddFiles(files);
    }

    /// <summary>
    /// Appends every path not already in the list, then refreshes the view, recomputes all previews
    /// and updates the status. The duplicate check compares full path strings exactly, and each new
    /// item starts with NewName equal to its current file name until the rules run.
    /// </summary>
    private void AddFiles(IEnumerable<string> paths)
    {
        foreach (var path in paths)
        {
            if (_items.Any(i => i.FullPath == path)) continue;

            _items.Add(new FileRenameItem
            {
                FullPath     = path,
                OriginalName = Path.GetFileName(path),
                NewName      = Path.GetFileName(path),
            });
        }

        // The drop zone and list swap visibility here, so the list becomes visible once the first
        // file is added.
        UpdateVisibility();
        // Runs over the whole list, so the counter numbers of existing items stay in order and new
        // items continue after them.
        ApplyAllRules();
        UpdateStatus();
    }

    // ── Drop files ────────────────────────────────────────────────────────
    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Drops that carry no file paths, such as plain text, are ignored.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

        var dropped = (string[])e.Data.GetData(DataFormats.FileDrop)!;
        var files = new List<string>();

        // A dropped file is taken as is and a dropped folder adds its top-level files; a path that
        // is neither is skipped.
        foreach (var p in dropped)
        {
            if (File.Exists(p))
                files.Add(p);
            else if (Directory.Exists(p))
                files.AddRange(Directory.GetFiles(p));
        }

        AddFiles(files);
    }

    /// <summary>
    /// Showing the Copy effect only for file drops tells the shell the window accepts them, and
    /// Handled stops further handling of the event.
    /// </summary>
    private void Window_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    // ── Rules changed ─────────────────────────────────────────────────────
    private void Rule_Changed(object sender, EventArgs e) => ApplyAllRules();

    /// <summary>
    /// Rebuilds every NewName from the item's OriginalName, so rules never stack on an earlier
    /// preview. The steps run in a fixed order: find and replace, prefix and suffix, counter, case,
    /// trimming, date, and finally removal of invalid characters. Example: "Photo.JPG" with prefix
    /// "x_", counter start 1 and digits 3, and lowercase gives "x_Photo", then "x_Photo_001", then
    /// "x_photo_001", and the kept extension makes it "x_photo_001.JPG".
    /// </summary>
    private void ApplyAllRules()
    {
        // With no items the method returns early, leaving the rename button as it was;
        // BtnClear_Click disables it itself.
        if (_applyingRules || _items.Count == 0) return;
        _applyingRules = true;

        // Unparsable counter fields fall back to start 1 and 3 digits.
        int    counterStart  = TryParseInt(txtCounterStart.Text,  1);
        int    counterDigits = TryParseInt(txtCounterDigits.Text, 3);
        int    counter       = counterStart;

        foreach (var item in _items)
        {
            // Only the last extension is split off: "archive.tar.gz" gives the name "archive.tar"
            // and the extension ".gz", which no rule changes.
            string name = Path.GetFileNameWithoutExtension(item.OriginalName);
            string ext  = Path.GetExtension(item.OriginalName);

            // 1. Find & Replace
            if (chkFindReplace.IsChecked == true && !string.IsNullOrEmpty(txtFind.Text))
            {
                // The checkbox picks between exact ordinal matching and ordinal matching that
                // ignores case; neither is culture-aware.
                var comp = chkFindCase.IsChecked == true
                    ? StringComparison.Ordinal
                    : StringComparison.OrdinalIgnoreCase;
                name = ReplaceString(name, txtFind.Text, txtReplace.Text, comp);
            }

            // 2. Prefix / Suffix
            if (chkPrefixSuffix.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(txtPrefix.Text))
                    name = txtPrefix.Text + name;
                if (!string.IsNullOrEmpty(txtSuffix.Text))
                    name = name + txtSuffix.Text;
            }

            // 3. Counter
            if (chkCounter.IsChecked == true)
            {
                // PadLeft pads to at least the given width and never cuts digits, so 1234 with 3
                // digits stays "1234".
                string num = counter.ToString().PadLeft(counterDigits, '0');
                name = name + "_" + num;
                counter++;
            }

            // 4. Change Case
            if (chkCase.IsChecked == true)
            {
                // Index 1 is uppercase and index 2 is title case; any other index, including -1
                // when nothing is selected, gives lowercase. Title case lowercases first because
                // ToTitleCase leaves words that are entirely uppercase unchanged.
                name = comboCase.SelectedIndex switch
                {
                    1 => name.ToUpperInvariant(),
                    2 => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name.ToLowerInvariant()),
                    _ => name.ToLowerInvariant(),
                };
            }

            // 5. Remove Characters
            if (chkRemoveChars.IsChecked == true)
            {
                // Trimming sees the name after prefix, counter and case have been applied, but
                // before the date is added. A count is applied only when it is below the current
                // length: "abcdef" with start 2 becomes "cdef", and then end 3 (3 < 4) leaves "c".
                int cs = TryParseInt(txtRemoveStart.Text, 0);
                int ce = TryParseInt(txtRemoveEnd.Text,   0);
                if (cs > 0 && cs < name.Length) name = name[cs..];
                if (ce > 0 && ce < name.Length) name = name[..^ce];
            }

            // 6. Insert Date
            if (chkDate.IsChecked == true)
            {
                // Uses today's local date in a fixed format; index 0 puts it before the name and
                // any other index puts it after.
                string dateStr = DateTime.Today.ToString("yyyy-MM-dd");
                name = comboDatePos.SelectedIndex == 0
                    ? dateStr + "_" + name
                    : name + "_" + dateStr;
            }

            // Only the computed name is cleaned; the extension taken from the original name is
            // appended unchanged.
            item.NewName = SanitizeFileNameComponent(name) + ext;
        }

        _applyingRules = false;

        // Reached only when the list has items, so the button is always enabled here.
        btnRename.IsEnabled = _items.Count > 0;
    }

    /// <summary>
    /// Fetched once and reused on every rule pass.
    /// </summary>
    private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars();

    /// <summary>Removes characters Windows does not allow in file names.</summary>
    private static string SanitizeFileNameComponent(string name)
    {
        // Each invalid character is removed in a separate pass over the string.
        foreach (char c in InvalidNameChars)
            name = name.Replace(c.ToString(), "");
        return name;
    }

    /// <summary>
    /// Replaces non-overlapping matches from left to right under the given comparison, resuming the
    /// search just after each match. Example: "aaa" with find "aa" and replace "b" appends "b",
    /// resumes at index 2, finds no more, and appends "a" to give "ba". The caller passes a
    /// non-empty find string; with an empty one the index would not advance.
    /// </summary>
    private static string ReplaceString(string s, string find, string replace, StringComparison comp)
    {
        var sb = new StringBuilder();
        int idx = 0;
        while (true)
        {
            int found = s.IndexOf(find, idx, comp);
            if (found < 0) { sb.Append(s, idx, s.Length - idx); break; }
            sb.Append(s, idx, found - idx);
            sb.Append(replace);
            idx = found + find.Length;
        }
        return sb.ToString();
    }

    // ── Rename Files ──────────────────────────────────────────────────────
    private void BtnRename_Click(object sender, RoutedEventArgs e)
    {
        // Cleared first, so Undo reverses only this run and not earlier ones.
        _undoHistory.Clear();
        int renamed = 0, errors = 0;

        foreach (var item in _items)
        {
            try
            {
                string dir      = Path.GetDirectoryName(item.FullPath)!;
                string newPath  = Path.Combine(dir, item.NewName);

                // An item whose name did not change counts as renamed but adds nothing to the undo
                // history.
                if (item.FullPath == newPath) { item.Status = "Done"; renamed++; continue; }

                // Case-only rename on case-insensitive filesystems (e.g. Windows)
                if (!string.Equals(item.FullPath, newPath, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(newPath))
                {
                    // Reached when a different file already holds the target name; the item is
                    // marked Error and that file is not overwritten.
                    item.Status = "Error";
                    errors++;
                    continue;
                }

                // Throws if the source is gone or access is denied, which the catch below turns
                // into an Error status.
                File.Move(item.FullPath, newPath);

                // Recorded only after a successful move, so Undo never tries to reverse a move
                // that failed.
                _undoHistory.Add((newPath, item.FullPath));

                // FullPath follows the file to its new location, while OriginalName stays the
                // same, so later previews are still built from the name the file had when added.
                item.FullPath = newPath;
                item.Status   = "Done";
                renamed++;
            }
            catch
            {
                item.Status = "Error";
                errors++;
            }
        }

        // Undo becomes available only if at least one file actually moved.
        btnUndo.IsEnabled = _undoHistory.Count > 0;
        lblStatus.Text = errors > 0
            ? string.Format(T("renamed_err"), renamed, errors)
            : string.Format(T("renamed"), renamed);
    }

    // ── Undo ──────────────────────────────────────────────────────────────
    private void BtnUndo_Click(object sender, RoutedEventArgs e)
    {
        int restored = 0;
        // Walks the history backwards so later moves are reversed before earlier ones.
        for (int i = _undoHistory.Count - 1; i >= 0; i--)
        {
            // Deconstructs the pair in the order it was stored: the path after the rename, then
            // the path before it.
            var (current, original) = _undoHistory[i];
            try
            {
                File.Move(current, original);
                // The item is found by its current path; a move that succeeded for a path not in
                // the list still counts as restored.
                var item = _items.FirstOrDefault(x => x.FullPath == current);
                if (item != null)
                {
                    item.FullPath     = original;
                    // NewName is reset to the restored file name here, but the ApplyAllRules call
                    // at the end rebuilds it from the rules.
                    item.NewName      = Path.GetFileName(original);
                    item.Status       = "Pending";
                }
                restored++;
            }
            catch { }
        }
        // Moves that failed are skipped without being counted, and the whole history is dropped
        // either way, so they cannot be retried.
        _undoHistory.Clear();
        btnUndo.IsEnabled = false;
        lblStatus.Text = string.Format(T("undone"), restored);
        ApplyAllRules();
    }

    // ── Clear ─────────────────────────────────────────────────────────────
    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        // Clears only the list and the undo history; no files on disk are touched.
        _items.Clear();
        _undoHistory.Clear();
        btnUndo.IsEnabled   = false;
        btnRename.IsEnabled = false;
        UpdateVisibility();
        UpdateStatus();
    }

    // ── ListView column resize ────────────────────────────────────────────
    private void ListFiles_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Splits the width between the two name columns after reserving 8 px and a fixed 80 px
        // status column. Example: ActualWidth 508 gives w = 500 and 210 px for each name column;
        // below 100 px the widths are left alone.
        double w = listFiles.ActualWidth - 8;
        if (w < 100) return;
        double col = (w - 80) / 2;
        colOrig.Width   = col;
        colNew.Width    = col;
        colStatus.Width = 80;
    }

    // ── Helpers ────────────────────────────────────────────────────────────
    private void UpdateVisibility()
    {
        // Exactly one of the drop zone and the file list is visible at a time.
        dropZone.Visibility  = _items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        listFiles.Visibility = _items.Count  > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Shows the empty-list message or the translated file count; ApplyLanguage builds the same
    /// text inline.
    /// </summary>
    private void UpdateStatus() =>
        lblStatus.Text = _items.Count == 0
            ? T("no_files")
            : string.Format(T("ready"), _items.Count);

    /// <summary>
    /// Parses with the current culture's integer rules and returns the default for empty or
    /// non-numeric text.
    /// </summary>
    private static int TryParseInt(string s, int def) =>
        int.TryParse(s, out int v) ? v : def;

    // ── Translation ───────────────────────────────────────────────────────
    private void ApplyLanguage()
    {
        // Always-visible labels
        lblVersion.Text       = "v" + AppVersion;
        // Each text comes through T, so a key missing in the chosen language shows the English
        // text instead.
        btnDonate.Content     = T("donate");

        // Status label
        lblStatus.Text = _items.Count == 0
            ? T("no_files")
            : string.Format(T("ready"), _items.Count);

        // Buttons
        btnClearAll.Content   = T("clear_all");
        btnUndo.Content       = T("undo");
        btnRename.Content     = T("rename");
        btnAddFiles.Content   = T("add_files");
        btnAddFolder.Content  = T("add_folder");

        // Header
        tbSubtitle.Text       = T("subtitle");

        // Drop zone
        tbDropTitle.Text      = T("drop_title");
        tbDropSub.Text        = T("drop_sub");

        // Rules panel
        tbRulesTitle.Text     = T("rules_title");
        chkFindReplace.Content  = T("rule_find");
        tbLblFind.Text          = T("lbl_find");
        tbLblReplace.Text       = T("lbl_replace");
        chkFindCase.Content     = T("lbl_case_s");

        chkPrefixSuffix.Content = T("rule_prefix");
        tbLblPrefix.Text        = T("lbl_prefix");
        tbLblSuffix.Text        = T("lbl_suffix");

        chkCounter.Content      = T("rule_counter");
        tbLblStart.Text         = T("lbl_start");
        tbLblDigits.Text        = T("lbl_digits");

        chkCase.Content         = T("rule_case");
        cbiCaseLower.Content    = T("case_lower");
        cbiCaseUpper.Content    = T("case_upper");
        cbiCaseTitle.Content    = T("case_title");

        chkDate.Content         = T("rule_date");
        tbDateFmt.Text          = T("date_format");
        chkRemoveChars.Content  = T("rule_remove");
        tbLblRemStart.Text      = T("lbl_rem_start");
        tbLblRemEnd.Text        = T("lbl_rem_end");

        // GridView column headers
        colOrig.Header   = T("col_orig");
        colNew.Header    = T("col_new");
        colStatus.Header = T("col_status");

        // Date combo items (rebuild to pick up new language)
        int datePos = comboDatePos.SelectedIndex;
        // Rebuilding the date items loses the selection, so the index is saved first and restored,
        // with 0 (before the name) when nothing was selected.
        comboDatePos.Items.Clear();
        comboDatePos.Items.Add(new ComboBoxItem { Content = T("date_prefix") });
        comboDatePos.Items.Add(new ComboBoxItem { Content = T("date_suffix") });
        comboDatePos.SelectedIndex = datePos >= 0 ? datePos : 0;

        // Refresh folder label if a folder was already selected
        if (!string.IsNullOrEmpty(_selectedFolder))
        {
            // Restores the folder bar for a folder picked earlier through Add Folder.
            lblFolder.Text       = _selectedFolder;
            folderBar.Visibility = Visibility.Visible;
        }

        // Highlights the button of the newly active language.
        UpdateLangButtons();

        // Re-translates the banner only if an update was found, whether or not it is currently
        // shown.
        if (_updateVersion != null)
        {
            lblBannerMsg.Text      = string.Format(T("update_msg"), _updateVersion);
            lblBannerDownload.Text = T("update_download");
        }
    }

    /// <summary>
    /// Styles the four language buttons, giving the active one the blue fill and the others the
    /// theme's subtitle color. It reads ThemeSubtitle from the application resources, so it must
    /// run after a theme dictionary is merged, which is why ApplyTheme calls it.
    /// </summary>
    private void UpdateLangButtons()
    {
        var blue       = new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB));
        var white      = Brushes.White;
        var clear      = Brushes.Transparent;
        var dimFg      = (Brush)Application.Current.Resources["ThemeSubtitle"];
        var dimBorder  = new SolidColorBrush(Color.FromArgb(80, 0x93, 0xC5, 0xFD));
        var thinBorder = new Thickness(1);

        // Pairs each button with its code; these codes are also the keys used in TR.
        foreach (var (btn, code) in new[]
        {
            (btnLangSK, "sk"), (btnLangEN, "en"), (btnLangCZ, "cz"), (btnLangDE, "de")
        })
        {
            bool active = code == _lang;
            btn.Background  = active ? blue : clear;
            btn.Foreground  = active ? white : dimFg;
            btn.BorderBrush = active ? blue : dimBorder;
            btn.BorderThickness = thinBorder;
        }
    }

    /// <summary>
    /// Saves before applying, so the choice persists even if later UI updates fail partway.
    /// </summary>
    private void SetLang(string lang)
    {
        _lang = lang;
        SaveLanguage();
        ApplyLanguage();
    }

    private void BtnLang_Click(object sender, RoutedEventArgs e)
    {
        // Each language button carries its code in Tag; a click from anything without a string Tag
        // is ignored.
        if (sender is Button btn && btn.Tag is string code)
            SetLang(code);
    }

    /// <summary>
    /// Prefers a saved code that matches LangCodes; a missing, unreadable or unknown file falls
    /// through to the system UI language. That mapping turns "cs" into "cz" and sends any unlisted
    /// language, such as "fr", to "sk".
    /// </summary>
    private string LoadLanguage()
    {
        try
        {
            if (File.Exists(LangPath))
            {
                var saved = File.ReadAllText(LangPath).Trim();
                if (Array.IndexOf(LangCodes, saved) >= 0) return saved;
            }
        }
        catch { }

        // First run: pick from system culture
        var sys = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
        return sys switch { "de" => "de", "cs" => "cz", "en" => "en", _ => "sk" };
    }

    /// <summary>
    /// Creates the settings folder if needed and writes the code as UTF-8 text; write errors are
    /// ignored, so the choice then lasts only for this session.
    /// </summary>
    private void SaveLanguage()
    {
        try
        {
            Directory.CreateDirectory(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir));
            File.WriteAllText(LangPath, _lang, Encoding.UTF8);
        }
        catch { }
    }

    // ── Theme ─────────────────────────────────────────────────────────────
    private void BtnTheme_Click(object sender, RoutedEventArgs e)
    {
        // Toggles the theme, applies it at once and persists the new setting.
        _isDark = !_isDark;
        ApplyTheme();
        SaveSettings();
    }

    /// <summary>
    /// Replaces all merged application dictionaries with a single Light or Dark theme file, so
    /// every resource must come from that one file.
    /// </summary>
    private void ApplyTheme()
    {
        var dict = new ResourceDictionary
        {
            Source = new Uri($"Themes/{(_isDark ? "Dark" : "Light")}Theme.xaml", UriKind.Relative)
        };
        Application.Current.Resources.MergedDictionaries.Clear();
        Application.Current.Resources.MergedDictionaries.Add(dict);

        // Read after the merge so the icon comes from the theme that was just loaded.
        btnTheme.Content = Application.Current.Resources["ThemeIcon"];

        // Refresh language buttons colors for new theme
        UpdateLangButtons();
    }

    // ── Donate ────────────────────────────────────────────────────────────
    private void BtnDonate_Click(object sender, RoutedEventArgs e) =>
        OpenUrl("https://ko-fi.com/example");

    /// <summary>
    /// Opens the author link through the same shell launch as the donate button.
    /// </summary>
    private void LblEvneviaLink_Click(object sender, MouseButtonEventArgs e) =>
        OpenUrl("https://maker.example");

    /// <summary>
    /// Opens the address with the shell's default handler; launch failures are ignored.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true }); }
        catch { }
    }

    // ── Settings ──────────────────────────────────────────────────────────
    private string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        AppDataDir, "settings.dat");

    /// <summary>
    /// Reads key=value lines; splitting at the first '=' only lets values contain '=', and lines
    /// without one or with unknown keys are skipped.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            if (!File.Exists(SettingsPath)) return;
            foreach (var line in File.ReadAllLines(SettingsPath))
            {
                var kv = line.Split('=', 2);
                if (kv.Length < 2) continue;
                if (kv[0] == "dark") _isDark = kv[1] == "1";
            }
        }
        catch { }
    }

    /// <summary>
    /// Rewrites the whole file with only the dark-theme line, so it is the only setting this file
    /// holds; write errors are ignored.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllLines(SettingsPath, [
                $"dark={( _isDark ? "1" : "0")}"
            ]);
        }
        catch { }
    }
}

/*
 * Holds one file's path, original name, proposed new name and status, and raises change
 * notifications so bound views refresh when NewName or Status changes.
 */
using System.ComponentModel;
namespace FileRenamerWPF.Models;
public class FileRenameItem : INotifyPropertyChanged {
    public string FullPath { get; set; }      = "";
    public string OriginalName { get; set; }  = "";
    private string _newName                   = "";
    public string NewName {
        get => _newName;
        set { _newName = value; OnPropChanged(nameof(NewName)); }
    }
    private string _status                    = "Pending";
    public string Status {
        get => _status;
        // Also notifies StatusColor, because that value is computed from Status and has no setter.
        set { _status = value; OnPropChanged(nameof(Status)); OnPropChanged(nameof(StatusColor)); }
    }
    /// <summary>
    /// Any status other than Done or Error, including the initial Pending, gets the default color.
    /// </summary>
    public string StatusColor => Status switch {
        "Done"  => "#22C55E",
        "Error" => "#EF4444",
        _       => "#6B7280",
    };
    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropChanged(string n) => PropertyChanged?.Invoke(this, new(n));
}

/*
 * Checks that a FileRenameItem's StatusColor follows its Status and that each Status change raises
 * change notifications for both properties. The subscribed handler records every property name
 * that is raised, and the asserts then count those names.
 */
using System.Collections.Generic;
using FileRenamerWPF.Models;
using Xunit;

namespace FileRenamerWPF.Tests;

public class FileRenameItemTests
{
    [Fact]
    public void StatusColorFollowsStatusAndIsRaisedWithIt()
    {
        var item = new FileRenameItem();
        var raised = new List<string?>();
        item.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // A fresh item, before any Status is set, must already report the same color that the
        // Pending case gives.
        Assert.Equal("#6B7280", item.StatusColor);
        item.Status = "Done";
        Assert.Equal("#22C55E", item.StatusColor);
        item.Status = "Error";
        Assert.Equal("#EF4444", item.StatusColor);
        item.Status = "Pending";
        Assert.Equal("#6B7280", item.StatusColor);

        // Three Status assignments raise Status three times, and StatusColor must be raised
        // alongside every one of them.
        Assert.Equal(3, raised.FindAll(n => n == nameof(FileRenameItem.Status)).Count);
        Assert.Equal(3, raised.FindAll(n => n == nameof(FileRenameItem.StatusColor)).Count);
    }
}

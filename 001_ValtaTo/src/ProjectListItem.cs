/*
 * Wraps one IProjectSettings as an entry of an ObservableCollection that the item also references,
 * so it can reorder itself within that list. MoveUp and MoveDown shift the item by one place with
 * the collection's Move and then announce CanMoveUp, CanMoveDown and CanDelete. Those three are
 * computed from the item's current index and the list size. UpdatePosition raises the same three
 * notifications without moving, for items whose index changed through another item's move.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

public sealed class ProjectListItem : INotifyPropertyChanged
{
    #region Private

    private IProjectSettings _project;
    private ObservableCollection<ProjectListItem> _parentList;

    #endregion Private

    public ProjectListItem(ObservableCollection<ProjectListItem> parentList, IProjectSettings project)
    {
        _project = project;
        _parentList = parentList;
    }


    #region Event Handlers
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion // Event Handlers

    public void MoveUp()
    {
        // Callers check CanMoveUp first, because at index 0 the target index is -1, which
        // ObservableCollection.Move rejects with an exception.
        _parentList.Move(_parentList.IndexOf(this), _parentList.IndexOf(this) - 1);

        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveUp"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveDown"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanDelete"));
        }
    }
    public void MoveDown()
    {
        // In the same way, on the last item the target index equals Count, which Move rejects, so
        // CanMoveDown is checked first.
        _parentList.Move(_parentList.IndexOf(this), _parentList.IndexOf(this) + 1);

        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveUp"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveDown"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanDelete"));
        }
    }

    public void UpdatePosition()
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveUp"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanMoveDown"));
            PropertyChanged(this, new PropertyChangedEventArgs("CanDelete"));
        }
    }

    public bool CanMoveUp { get { return _parentList.IndexOf(this) > 0; } }
    public bool CanMoveDown { get { return _parentList.IndexOf(this) < _parentList.Count - 1; } }
    /// <summary>
    /// At least one item must remain, so a list with a single entry reports that it cannot be
    /// deleted.
    /// </summary>
    public bool CanDelete { get { return _parentList.Count > 1; } }
    public IProjectSettings Project { get { return _project; } }
    /// <summary>
    /// The property is write-only and rebinds the list that every index check and move uses.
    /// </summary>
    public ObservableCollection<ProjectListItem> Parent { set { _parentList = value; } }
}

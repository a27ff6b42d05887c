using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the worker task priority list: the tasks it stands for, its id in the saved order
/// and its row in the UI.
/// </summary>
[System.Serializable]
public class TaskDragItem
{
    public int id;
    public List<Manager.PossibleTasks> tasksForItem = new List<Manager.PossibleTasks>();
    public RectTransform itemRect;
}

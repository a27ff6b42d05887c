using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The worker task priority list. Workers try the tasks of dragItems from first to last; idList
/// holds the item ids in that order, which is what the save keeps.
/// </summary>
public class TaskDragListHolder : MonoBehaviour
{
    public static TaskDragListHolder instance;

    public List<TaskDragItem> dragItems = new List<TaskDragItem>();
    public List<int> idList = new List<int>();

    private void Awake()
    {
        instance = this;

        // Without rows set up in the scene, every task that has a handler gets its own row, in the
        // order the handlers are registered (Supply first, Interact just below it).
        if (dragItems.Count == 0)
        {
            Manager.PossibleTasks[] defaultOrder =
            {
                Manager.PossibleTasks.Supply, Manager.PossibleTasks.Interact, Manager.PossibleTasks.HarvestMark,
                Manager.PossibleTasks.Carry, Manager.PossibleTasks.Water, Manager.PossibleTasks.Plant,
                Manager.PossibleTasks.Harvest, Manager.PossibleTasks.Weed, Manager.PossibleTasks.Pluck
            };
            foreach (Manager.PossibleTasks task in defaultOrder)
                dragItems.Add(new TaskDragItem { id = (int)task, tasksForItem = new List<Manager.PossibleTasks> { task } });
        }
        UpdateIdList();
    }

    /// <summary>
    /// Puts the rows in the saved order. Ids that match no row are skipped, and rows missing from
    /// the saved order keep their relative order after the others.
    /// </summary>
    public void SetStartTaskList(List<int> savedOrder)
    {
        List<TaskDragItem> ordered = new List<TaskDragItem>(dragItems.Count);
        foreach (int id in savedOrder)
        {
            TaskDragItem item = dragItems.Find(x => x.id == id);
            if (item != null && !ordered.Contains(item))
                ordered.Add(item);
        }
        foreach (TaskDragItem item in dragItems)
        {
            if (!ordered.Contains(item))
                ordered.Add(item);
        }

        dragItems = ordered;
        for (int i = 0; i < dragItems.Count; i++)
        {
            if (dragItems[i].itemRect != null)
                dragItems[i].itemRect.SetSiblingIndex(i);
        }
        UpdateIdList();
    }

    private void UpdateIdList()
    {
        idList.Clear();
        foreach (TaskDragItem item in dragItems)
            idList.Add(item.id);
    }
}

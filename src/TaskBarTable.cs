/*
 * Keeps task bar rows in memory, filling them from parameter dictionaries through
 * NetworkDataContract: List rebuilds the whole list, Add replaces by id and Update patches a row
 * in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
using Hope.Common.Protocol;

/// <summary>
/// Task bar rows keyed by int id; an add replaces any row with the same id.
/// </summary>
public class TaskBarTable : DBManager.ITable
{
    public List<TaskBarEntity> ItemList = new List<TaskBarEntity>();

    public object Add(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var entity = new TaskBarEntity();
        NetworkDataContract<TaskBarEntity>.Deserialize(data, entity);
        // Removing first keeps at most one row per Id, with the latest data winning.
        Delete(entity.Id);
        ItemList.Add(entity);
        return entity;
    }

    public bool Delete(object Id)
    {
        var Item = ItemList.FirstOrDefault(p => p.Id == (int)Id);
        if (Item == null) return false;
        ItemList.Remove(Item);
        return true;
    }

    public IList List(object userData)
    {
        ItemList.Clear();
        foreach (Dictionary<byte, object> row in (IList)userData)
        {
            Add(row);
        }
        return ItemList;
    }

    public object Update(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        // Finds the row by the int under key 0; only keys present overwrite members, and an
        // unknown id adds nothing.
        var entity = ItemList.FirstOrDefault(p => p.Id == (int)data[0]);
        if (entity == null) return null;
        NetworkDataContract<TaskBarEntity>.Deserialize(data, entity);
        return entity;
    }
}

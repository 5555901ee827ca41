/*
 * Keeps the client-side list of activity entities and applies server rows to it. Each row is a
 * dictionary keyed by byte codes, and key 0 holds the entity's ObjectId. List rebuilds the whole
 * list through Add. Add replaces any entry that shares that Id. Update writes into the existing
 * instance in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;

public class ActivityTable : DBManager.ITable
{
    //存储的实体
    public List<ActivityEntity> ItemList = new List<ActivityEntity>();

    public object Add(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var Id = (ObjectId)data[0];
        GameLog.Info("try to add ID= " + Id);
        // If no ActivityEntity can be created, the row is dropped and null is returned, so
        // DBManager raises no add event.
        if (TypeCreatorExpressionTree<ActivityEntity>.TryCreate(out ActivityEntity activity))
        {
            NetworkDataContract<ActivityEntity>.Deserialize(data, activity);
            // Removing any entry with the same Id first means a repeated row replaces the old
            // entity instead of duplicating it.
            Delete(Id);
            ItemList.Add(activity);
            return activity;
        }
        GameLog.Info("not found task bar ID {0}", Id);
        return null;
    }

    //从表中删除活动
    public bool Delete(object Id)
    {
        var Item = ItemList.FirstOrDefault(p => p.Id == (ObjectId)Id);
        if (Item == null) return false;
        ItemList.Remove(Item);
        return true;
    }

    //查询活动表
    public IList List(object userData)
    {
        ItemList.Clear();
        foreach (Dictionary<byte, object> typeCodes in (IList)userData)
        {
            Add(typeCodes);
        }
        return ItemList;
    }

    //更新活动
    public object Update(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var id = (ObjectId)data[0];
        var activity = ItemList.FirstOrDefault(p => p.Id == id);
        if (activity == null) return null;
        NetworkDataContract<ActivityEntity>.Deserialize(data, activity);
        return activity;
    }
}

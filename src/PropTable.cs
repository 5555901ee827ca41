/*
 * Keeps the client-side list of prop entities and applies server rows to it, reading each row's
 * ObjectId at key 0. List clears and refills the list through Add, which accepts only new Ids of
 * known prop types. Update deserializes into the entity already held.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using UnityEngine;

public class PropTable : DBManager.ITable
{
    //存储的实体
    public List<PropEntity> ItemList = new List<PropEntity>();

    public object Add(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var Id = (ObjectId)data[0];
        // A row whose Id is already listed is ignored, and the null result means no add event.
        if (ItemList.FirstOrDefault(p => p.Id == Id) != null)
        {
            return null;
        }

        // Key 1 holds the prop type Id. A type missing from the prop meta table shows a message
        // and rejects the row.
        var propTypeId = (int)data[1];
        var exist = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (exist == null)
        {
            视图_冒泡消息.ShowMessage("错误的道具类型{0}", propTypeId);
            return null;
        }
        var prop = new PropEntity();
        NetworkDataContract<PropEntity>.Deserialize(data, prop);
        ItemList.Add(prop);
        return prop;
    }

    //从表中删除道具
    public bool Delete(object Id)
    {
        var Item = ItemList.FirstOrDefault(p => p.Id == (ObjectId)Id);
        if (Item == null) return false;
        ItemList.Remove(Item);
        return true;
    }

    //查询道具表
    public IList List(object userData)
    {
        ItemList.Clear();
        foreach (Dictionary<byte, object> typeCodes in (IList)userData)
        {
            Add(typeCodes);
        }
        return ItemList;
    }

    //更新道具
    public object Update(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var id = (ObjectId)data[0];
        var prop = ItemList.FirstOrDefault(p => p.Id == id);
        if (prop == null)
        {
            // Updating an Id that is not held logs an error and returns null, so no update event
            // follows.
            Debug.LogErrorFormat("not found prop {0}",id);
            return null;
        }
        NetworkDataContract<PropEntity>.Deserialize(data, prop);
        return prop;
    }
}

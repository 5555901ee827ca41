/*
 * Keeps the client-side list of pet entities and applies server rows to it, reading each row's
 * ObjectId at key 0. List clears and refills the list through Add. Update deserializes into the
 * instance already held, so anything referencing that entity sees the change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;

public class AnimalTable : DBManager.ITable
{
    //存储的实体
    public List<AnimalEntity> ItemList = new List<AnimalEntity>();

    public object Add(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var Id = (ObjectId)data[0];
        // A row whose Id is already listed is ignored and null is returned, so the existing entity
        // keeps its data until Update changes it.
        if (ItemList.FirstOrDefault(p => p.Id == Id) != null) return null;
        var animal = new AnimalEntity();
        NetworkDataContract<AnimalEntity>.Deserialize(data, animal);
        ItemList.Add(animal);
        return animal;
    }

    //从表中删除宠物
    public bool Delete(object Id)
    {
        var Item = ItemList.FirstOrDefault(p => p.Id == (ObjectId)Id);
        if (Item == null) return false;
        ItemList.Remove(Item);
        return true;
    }

    //查询宠物表
    public IList List(object userData)
    {
        ItemList.Clear();
        foreach (Dictionary<byte, object> typeCodes in (IList)userData)
        {
            Add(typeCodes);
        }
        return ItemList;
    }

    //更新宠物
    public object Update(object userData)
    {
        var data = (Dictionary<byte, object>)userData;
        var id = (ObjectId)data[0];
        var animal = ItemList.FirstOrDefault(p => p.Id == id);
        if (animal == null) return null;
        NetworkDataContract<AnimalEntity>.Deserialize(data, animal);
        return animal;
    }
}

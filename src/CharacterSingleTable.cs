/*
 * Holds the one current player entity. Only Update does work: it deserializes each row into the
 * same readonly PlayerEntity, so references to it stay current, while Add, Delete and List do
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Model;
using Hope.Common.Protocol;

public class CharacterSingleTable : DBManager.ITable
{
    //当前角色
    public readonly PlayerEntity Item = new PlayerEntity();

    public object Add(object userData)
    {
        return null;
    }

    public bool Delete(object Id)
    {
        return false;
    }

    public IList List(object userData)
    {
        return null;
    }

    //更新角色
    public object Update(object userData)
    {
        NetworkDataContract<PlayerEntity>.Deserialize((Dictionary<byte, object>)userData, Item);
        return Item;
    }
}

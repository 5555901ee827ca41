/*
 * Routes server table operations to one client-side table per entity type and announces each
 * result through DB events. The static constructor builds the type-to-table map and points Player
 * at the character table's entity before any member is used. TableOperation picks the table by
 * type and the action by operation code, and does nothing for unmapped types or unlisted codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;

public static class DBManager
{
    /// <summary>
    /// 接口表
    /// 游戏中不直接操作数据存储
    /// 集体操作由枚举决定，获取结果也由枚举决定
    /// 
    /// TableOperationCode
    /// List:获取list
    /// Add:新增单个Item
    /// Delete:删除
    /// Update:更新
    /// </summary>
    public interface ITable
    {
        IList List(object userData);
        object Add(object userData);
        bool Delete(object Id);
        object Update(object userData);
    }

    public static CharacterSingleTable _CharacterTable = new CharacterSingleTable();
    public static PropTable _PropTable = new PropTable();
    public static AnimalTable _AnimalTable = new AnimalTable();
    public static ActivityTable _ActivityTable = new ActivityTable();
    public static TaskBarTable _TaskBarTable = new TaskBarTable();

    public static PlayerEntity Player;
    private static readonly Dictionary<TableTypeCode, ITable> tableDic;

    static DBManager()
    {
        tableDic = new Dictionary<TableTypeCode, ITable>();
        tableDic.Add(TableTypeCode.CharacterSingle, _CharacterTable);
        // Both character type codes share one table, so either of them updates the same
        // PlayerEntity.
        tableDic.Add(TableTypeCode.Player, _CharacterTable);
        tableDic.Add(TableTypeCode.Prop, _PropTable);
        tableDic.Add(TableTypeCode.Animal, _AnimalTable);
        tableDic.Add(TableTypeCode.Activity, _ActivityTable);
        tableDic.Add(TableTypeCode.TaskBarEntity, _TaskBarTable);
        // Player is the character table's readonly Item, which Update fills in place, so Player
        // shows the data from the latest update.
        Player = _CharacterTable.Item;
    }

    /// <summary>
    /// 对表进行操作
    /// </summary>
    /// <param name="entityType"></param>
    /// <param name="actionType"></param>
    /// <param name="userData"></param>
    public static void TableOperation(TableTypeCode entityType, TableOperationCode actionType, object userData)
    {
        if (!tableDic.TryGetValue(entityType, out ITable table)) return;
        switch (actionType)
        {
            case TableOperationCode.List:
                DBListEvent.Trigger(entityType, table.List(userData));
                break;
            case TableOperationCode.Add:
                var obj=table.Add(userData);
                // A null result, such as a duplicate or rejected row, raises no add event.
                if(obj!=null)DBAddEvent.Trigger(entityType, obj);
                break;
            case TableOperationCode.Delete:
                // The delete event fires with the given Id even when no entry was found.
                table.Delete(userData);
                DBDeleteEvent.Trigger(entityType, userData);
                break;
            case TableOperationCode.Update:
                try
                {
                    var backObj = table.Update(userData);
                    if (backObj != null) DBUpdateEvent.Trigger(entityType, backObj);
                }
                catch (Exception e)
                {
                    // On failure, each key, value and value type of the row is logged, and then
                    // the exception is rethrown so the caller still receives it.
                    Debug.LogErrorFormat("TableOperationCode.Update 出错,准备打印userData "+e.Message);
                    foreach (var kv in (Dictionary<byte, object>)userData)
                    {
                        Debug.LogErrorFormat("key={0},v={1},t={2}",kv.Key,kv.Value,kv.Value.GetType());
                    }
                    throw;
                }
                break;
        }
    }
}

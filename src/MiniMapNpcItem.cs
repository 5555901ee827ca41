/*
 * A minimap entry for one NPC. SetName shows its name and keeps its meta, and OnClickNpcName
 * raises the static OnClick with that meta.
 */
using System;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.UI;

public class MiniMapNpcItem : MonoBehaviour
{
    public Text _text;
    NpcObject _meta;
    ObjectId mmoId;
    
    public static event Action<NpcObject> OnClick;

    private void Awake()
    {
    }

    public void SetName(NpcObject meta, ObjectId mmoId)
    {
        _meta = meta;
        _text.text = meta.Name;

        this.mmoId = mmoId;
    }

    public void OnClickNpcName()
    {
        OnClick?.Invoke(_meta);
    }
}

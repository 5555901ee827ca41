/*
 * Loads addressable assets in coroutines: the "avatar" sprite set is handed to IconConverter, and
 * sprite "t2" is placed on Arrow. The release methods return the stored handles to Addressables,
 * and UnloadUnusedAssets frees unreferenced assets.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Peppermint.DataBinding;

public class IconLoaderTest : MonoBehaviour
{
    public SpriteRenderer Arrow;
    public SpriteRenderer Fireball;

    private AsyncOperationHandle<Sprite> t1Handler;
    private AsyncOperationHandle<Sprite> t2Handler;
    private AsyncOperationHandle<SpriteSet> avatarHandler;
    // Start is called before the first frame update
    void Start()
    {
        // Logs 2, the list's count.
        List<string> s = new List<string>() { "1", "b" };
        Debug.LogFormat(s.Count.ToString());
    }

    public void StartLoadFireball()
    {
        StartCoroutine(LoadAssetFireball());
    }

    public void StartLoadArrow()
    {
        StartCoroutine(LoadAssetArrow());
    }

    IEnumerator LoadAssetFireball()
    {
        avatarHandler = Addressables.LoadAssetAsync<SpriteSet>("avatar");
        yield return avatarHandler;
        
        IconConverter.SetSpriteSet(avatarHandler.Result);
    }
    
    IEnumerator LoadAssetArrow()
    {
        t2Handler = Addressables.LoadAssetAsync<Sprite>("t2");
        yield return t2Handler;

        Arrow.sprite = t2Handler.Result;
    }

    public void ReleaseT1()
    {
        // IsValid keeps a handle that was never loaded from being released.
        if (avatarHandler.IsValid())
        {
            Addressables.Release(avatarHandler);
        }
    }
    
    public void ReleaseT2()
    {
        Addressables.Release(t2Handler);
    }

    public void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }
}

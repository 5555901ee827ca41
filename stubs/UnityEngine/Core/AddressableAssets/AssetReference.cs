// Stand-in for Unity's Addressables AssetReference (engine stand-in): an inspector reference to a catalog entry.
namespace UnityEngine.AddressableAssets
{
    [System.Serializable]
    public class AssetReference
    {
    }
}

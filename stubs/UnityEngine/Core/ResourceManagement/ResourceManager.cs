// Stand-in for Unity Addressables' UnityEngine.ResourceManagement types: ResourceManager, IResourceLocation, SceneInstance (engine stand-in).
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        // Called with every failed operation; when null, the failure is logged (Addressables.LogException).
        public static Action<AsyncOperationHandle, Exception> ExceptionHandler { get; set; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }

        string ProviderId { get; }

        IList<IResourceLocation> Dependencies { get; }

        int DependencyHashCode { get; }

        bool HasDependencies { get; }

        object Data { get; }

        string PrimaryKey { get; }

        Type ResourceType { get; }

        int Hash(Type resultType);
    }

    // A catalog entry of src/Content/catalog.json.
    public class ResourceLocationBase : IResourceLocation
    {
        public ResourceLocationBase(string name, string id, string providerId, Type type)
        {
            PrimaryKey = name;
            InternalId = id;
            ProviderId = providerId;
            ResourceType = type;
        }

        public string InternalId { get; }

        public string ProviderId { get; }

        /// <summary>
        /// Each call returns a new empty list and HasDependencies is false, while Addressables'
        /// ResourceLocationBase keeps the dependency locations given to its constructor.
        /// </summary>
        public IList<IResourceLocation> Dependencies => new List<IResourceLocation>();

        public int DependencyHashCode => 0;

        public bool HasDependencies => false;

        public object Data => null;

        public string PrimaryKey { get; }

        public Type ResourceType { get; }

        public int Hash(Type resultType) => (PrimaryKey ?? "").GetHashCode() * 31 + (resultType?.GetHashCode() ?? 0);

        public override string ToString() => PrimaryKey;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal SceneInstance(Scene scene)
        {
            Scene = scene;
        }

        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.ResourceManagement.Exceptions
{
    public class OperationException : Exception
    {
        public OperationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

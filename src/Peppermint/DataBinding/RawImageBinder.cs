using Hope.Common.Meta.Model;
using UnityEngine;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Binds the ModelObject at path to a 3D preview of 视图_3D模型, with the model placed at
    /// ModelPosition in front of the preview camera. The preview is released on destroy.
    /// </summary>
    [Binder]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/RawImage Binder")]
    public class RawImageBinder : MonoBehaviour
    {
        public string path;
        public Vector3 ModelPosition;
        private IBinding binding;
        private IDataContext dataContext;
        private ModelObject _model;

        public ModelObject Model
        {
            get { return _model; }
            set
            {
                _model = value;
                if (value != null)
                {
                    视图_3D模型.AddModel(this, value);
                }
            }
        }

        private void Start()
        {
            binding = new Binding(path, this, "Model");
            BindingUtility.AddBinding(binding, transform, out dataContext);
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(binding, dataContext);
            视图_3D模型.ReleaseModel(this);
        }
    }
}

/*
 * Applies Opacity as the alpha of a white _Color in a per-renderer property block. This happens on
 * Awake and whenever the value changes in the inspector, including in edit mode.
 */
using UnityEngine;

namespace Tiled2Unity
{
    [ExecuteInEditMode]
    public class GPUInstancing : MonoBehaviour
    {
        [Range(0, 1)]
        public float Opacity = 1.0f;

        private void Awake()
        {
            SetPropertyBlock();
        }

        void OnValidate()
        {
            SetPropertyBlock();
        }

        void SetPropertyBlock()
        {
            if (null != gameObject.GetComponent<MeshRenderer>())
            {
                MaterialPropertyBlock pb = new MaterialPropertyBlock();
                pb.SetColor("_Color", new Color(1f, 1f, 1f, Opacity));
                gameObject.GetComponent<MeshRenderer>().SetPropertyBlock(pb);
            }
        }
    }
}

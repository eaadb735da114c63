/*
 * Forwards each render of this water tile to the reflection and water components, so one shared
 * pair can serve several tiles. References left empty in the Inspector are looked up once in
 * Start, on the parent when there is one, otherwise on this object.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode] // Make mirror live in-edit
    public class WaterTile : MonoBehaviour
    {
        public PlanarReflection reflection;
        public WaterBase waterBase;

        public void Start()
        {
            AcquireComponents();
        }

        private void AcquireComponents()
        {
            if (!reflection)
            {
                // With a parent present, this object itself is never searched, so the components
                // must sit on the parent.
                if (transform.parent)
                {
                    reflection = transform.parent.GetComponent<PlanarReflection>();
                }
                else
                {
                    reflection = transform.GetComponent<PlanarReflection>();
                }
            }

            if (!waterBase)
            {
                if (transform.parent)
                {
                    waterBase = transform.parent.GetComponent<WaterBase>();
                }
                else
                {
                    waterBase = transform.GetComponent<WaterBase>();
                }
            }
        }

        /// <summary>
        /// Unity calls this once for each camera about to draw the tile, which is why
        /// Camera.current is passed on.
        /// </summary>
        public void OnWillRenderObject()
        {
            if (reflection)
            {
                reflection.WaterTileBeingRendered(transform, Camera.current);
            }
            if (waterBase)
            {
                waterBase.WaterTileBeingRendered(transform, Camera.current);
            }
        }
    }
}

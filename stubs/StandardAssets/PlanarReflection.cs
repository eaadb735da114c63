// Stand-in for the Standard Assets water reflection: it keeps the tile and camera it was last asked to draw.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class PlanarReflection : MonoBehaviour
    {
        public Transform renderedTile;
        public Camera renderingCamera;

        public void WaterTileBeingRendered(Transform tr, Camera currentCam)
        {
            renderedTile = tr;
            renderingCamera = currentCam;
        }
    }
}

// Stand-in for the Standard Assets water base: it keeps the tile and camera it was last asked to draw.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class WaterBase : MonoBehaviour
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

using UnityEngine;

namespace Mech3D
{
    public static class RectTransformExtensions
    {
        // MainUI.SetRectSize as an extension, returning the RectTransform so that calls chain
        public static RectTransform SetRectSize(this RectTransform t, float x, float y)
        {
            MainUI.SetRectSize(t, x, y);
            return t;
        }
    }
}

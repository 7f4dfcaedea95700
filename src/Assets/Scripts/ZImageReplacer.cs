using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the MW3 texture named replaceWith (e.g. MainUI.MechIcon_Green) on this object's Image.
/// </summary>
public class ZImageReplacer : MonoBehaviour
{
    string _replaceWith;
    public string replaceWith
    {
        get { return _replaceWith; }
        set
        {
            _replaceWith = value;
            var image = GetComponent<Image>();
            if (image != null && value != null)
                image.sprite = MainUI.mainUI.cachedSprites.GetByName(value);
        }
    }
}

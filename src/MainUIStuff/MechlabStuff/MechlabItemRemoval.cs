/*
 * Collapses a UI image vertically until it disappears. Start records its height and removes any
 * Button so it can no longer be clicked. Update then shrinks it every frame and destroys it at
 * zero height.
 */
using UnityEngine;
using UnityEngine.UI;

public class MechlabItemRemoval : MonoBehaviour
{
    private Image main;
    private float height;
    private float maxHeight;

    private void Start()
    {
        main = gameObject.GetComponent<Image>();

        height = main.rectTransform.rect.height;
        maxHeight = height;

        var btn = main.gameObject.GetComponent<Button>();
        if (btn != null)
        {
            btn.onClick.RemoveAllListeners();
            Destroy(btn);
        }

        main.raycastTarget = false;
    }

    private void Update()
    {
        // Shrinks at eight full heights per second, so the collapse takes about 1/8 s.
        height = Mathf.MoveTowards(height, 0, Time.deltaTime * (maxHeight * 8));
        main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        if (height <= 0)
        {
            Destroy(gameObject);
        }
    }
}

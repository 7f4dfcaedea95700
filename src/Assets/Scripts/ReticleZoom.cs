/*
 * Provides a magnified view under the reticle: a narrow 5-degree camera renders into a
 * quarter-size texture shown on a UI RawImage that follows the reticle. The camera sits at the
 * main camera and aims at the player mech's aim point while the mode is Open, and the lens scales
 * between zero and full size as the mode changes. Opening only takes effect while the player mech
 * is powered and not destroyed.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ReticleZoom : MonoBehaviour
{
    public enum Mode
    {
        Closed, Open
    }

    public bool lockedMode = false;

    Mode _mode = Mode.Closed;

    /// <summary>
    /// Requests to open are dropped while userCanZoom is false; closing always succeeds.
    /// </summary>
    public Mode mode
    {
        get { return _mode; }
        set
        {
            if (value != _mode)
            {
                if (value == Mode.Open)
                {
                    if (userCanZoom) _mode = value;
                }
                else _mode = value;
            }
        }
    }

    public Camera zoomCamera;
    RenderTexture rTexture;

    public RawImage lens;

    private void Start()
    {
        zoomCamera = gameObject.AddComponent<Camera>();
        zoomCamera.fieldOfView = 5;
        zoomCamera.farClipPlane = 3600;
        // A quarter of the UI size, e.g. 1920 by 1080 gives a 480 by 270 texture with a 24-bit
        // depth buffer.
        rTexture = new RenderTexture(Mathf.RoundToInt(MainUI.uiWidth / 4), Mathf.RoundToInt(MainUI.uiHeight / 4), 24);
        zoomCamera.targetTexture = rTexture;

        lens = MainUI.CreateRawImageRect(ui.transform);
        lens.texture = rTexture;
        MainUI.SetRectSize(lens.rectTransform, rTexture.width, rTexture.height);
        lens.raycastTarget = false;

        name = "Zoom Lens";
    }

    public bool userCanZoom
    {
        get { return playerMech != null && playerMech.power && playerMech.state != Mech.State.Destroyed; }
    }

    private void LateUpdate()
    {
        transform.position = Camera.main.transform.position;

        if (ui != null && ui.reticle != null)
        {
            if (playerMech != null)
            {
                //Always shut off if not allowed
                if(!userCanZoom && mode == Mode.Open)
                {
                    mode = Mode.Closed;
                }

                //Enable camera and activate lens if mode
                if (mode == Mode.Open)
                {
                    zoomCamera.enabled = true;
                    transform.LookAt(playerMech.aimPoint.position, Vector3.up);

                    //Lens is aligned to Reticle
                    lens.rectTransform.position = ui.reticle.main.rectTransform.position;
                    // Scale changes by 8 per second, so the lens grows from zero to full size, or
                    // shrinks back, in an eighth of a second; it keeps tracking the reticle while
                    // shrinking.
                    lens.rectTransform.localScale = Vector3.MoveTowards(lens.rectTransform.localScale, Vector3.one, Time.deltaTime * 8);


                    //Lens is moved to the first sibling position
                    lens.rectTransform.SetAsFirstSibling();
                }
                else
                {
                    lens.rectTransform.localScale = Vector3.MoveTowards(lens.rectTransform.localScale, Vector3.zero, Time.deltaTime * 8);
                    lens.rectTransform.position = ui.reticle.main.rectTransform.position;
                    // The camera stops rendering when closed, so the shrinking lens keeps showing
                    // the last rendered image.
                    zoomCamera.enabled = false;
                }
            }
            else
            {
                //If player mech is null, die.
                Destroy(gameObject);
            }
        }
    }

    #region References

    public Mech playerMech { get { return reader.playerMech; } }

    public Main reader { get { return Main.reader;  } }

    public MainUI ui
    {
        get { return MainUI.mainUI; }
    }

    #endregion
}

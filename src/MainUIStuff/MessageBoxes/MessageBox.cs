/*
 * Builds modal pop-ups on the main UI. The static Quick helpers add a MessageBox to a fresh image,
 * and Start wraps that image in a screen-sized translucent backdrop and fills it according to
 * popUpType. A DiscardMessage shows one text line and closes when either the box or the backdrop
 * is clicked. A MiniMenu shows one clickable entry per action and closes after an entry runs or on
 * Escape. Every close path destroys the backdrop, and the box goes with it because the box is the
 * backdrop's child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Critical;

public class MessageBox : MonoBehaviour
{
    public enum PopUpType
    {
        DiscardMessage,
        MiniMenu,
        Dialog
    }

    public PopUpType popUpType;
    /// <summary>
    /// Maps each entry label to its callback. Only Start's MiniMenu branch reads it, so it must be
    /// set before the first frame, as QuickMiniMenu does.
    /// </summary>
    private Dictionary<string, UnityEngine.Events.UnityAction> actions;
    /// <summary>
    /// Invoked only on the Escape path in Update, not when an entry is clicked.
    /// </summary>
    public UnityEngine.Events.UnityAction miniMenuClose;
    public Image main;

    public Image backDropOccluder;

    public string messageText;


    /// <summary>
    /// Current height of a DiscardMessage box, grown in Update. It starts at zero so the box opens
    /// from nothing.
    /// </summary>
    private float popUp = 0;

    public MainUI ui
    {
        get
        {
            return (MainUI.mainUI);
        }
    }

    private void Start()
    {
        // The backdrop takes the box's old parent and the box moves under it, so destroying the
        // backdrop removes both.
        backDropOccluder = MainUI.CreateImageRect(transform.parent);
        transform.SetParent(backDropOccluder.rectTransform);
        backDropOccluder.rectTransform.localPosition = Vector3.zero;
        backDropOccluder.color = new Color(0, 0, 0, .25f);

        MainUI.SetRectSize(backDropOccluder.rectTransform, Screen.width, Screen.height);

        transform.localPosition = Vector3.zero;

        main = gameObject.GetComponent<Image>();
        main.sprite = ui.sprite_messageBox;

        // Starts with zero height. DiscardMessage grows it in Update, and for MiniMenu the
        // ContentSizeFitter below sets the height.
        MainUI.SetRectSize(main.rectTransform, 256, 0);

        main.type = Image.Type.Sliced;

        switch(popUpType)
        {
            case PopUpType.DiscardMessage:
                var l = main.gameObject.AddComponent<VerticalLayoutGroup>();
                {
                    l.childControlHeight = true;
                    l.childControlWidth = true;

                    l.childForceExpandHeight = true;
                    l.childForceExpandWidth = true;


                    l.padding.left = 32;
                    l.padding.right = l.padding.left;
                    l.padding.top = l.padding.left;
                    l.padding.bottom = l.padding.left;
                }

                var T1 = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
                T1.text = messageText;
                T1.raycastTarget = false;
                T1.alignment = TextAnchor.MiddleCenter;

                var btn1 = main.gameObject.AddComponent<Button>();
                {
                    btn1.onClick.AddListener(delegate
                    {
                        Destroy(backDropOccluder.gameObject);
                    });
                }

                var btn2 = backDropOccluder.gameObject.AddComponent<Button>();
                {
                    btn2.onClick.AddListener(delegate
                    {
                        Destroy(backDropOccluder.gameObject);
                    });
                }

                break;
            case PopUpType.MiniMenu:
                // A null actions throws here, so a MiniMenu needs actions set before Start.
                foreach (var pair in actions)
                {
                    var t3 = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
                    t3.text = pair.Key;
                    t3.alignment = TextAnchor.MiddleCenter;

                    var btn3 = t3.gameObject.AddComponent<Button>();

                    btn3.onClick.AddListener(pair.Value);
                    // Listeners fire in the order added, so the entry's own action runs first and
                    // then the menu closes.
                    btn3.onClick.AddListener(delegate
                    {
                        Destroy(backDropOccluder.gameObject);
                    });
                }

                var lt = main.gameObject.AddComponent<VerticalLayoutGroup>();
                {
                    lt.childControlHeight = true;
                    lt.childControlWidth = true;

                    lt.padding.left = 32;
                    lt.padding.right = lt.padding.left;
                    lt.padding.top = lt.padding.left;
                    lt.padding.bottom = lt.padding.left;

                    lt.spacing = 12f;
                }

                var cs = main.gameObject.AddComponent<ContentSizeFitter>();
                cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                break;
        }

        // Moves the backdrop after its siblings so it draws over the rest of that UI.
        backDropOccluder.transform.SetAsLastSibling();
    }

    private void Update()
    {
        switch(popUpType)
        {
            case PopUpType.DiscardMessage:
                // Grows at 2048 units per second toward 128, so the box reaches full height in
                // 1/16 s. The width is fixed at 512.
                popUp = Mathf.MoveTowards(popUp, 128, Time.deltaTime * 128 * 16);
                MainUI.SetRectSize(main.rectTransform, 512, popUp);
                break;
            case PopUpType.MiniMenu:
                if(Keyboard.current[Key.Escape].wasPressedThisFrame)
                {
                    miniMenuClose?.Invoke();
                    Destroy(backDropOccluder.gameObject);
                }
                break;
        }
        
    }

    public static MessageBox QuickMiniMenu(Dictionary<string, UnityEngine.Events.UnityAction> actionsList)
    {
        // Returns null when Main.minimal is set, so callers must check the result.
        if(!Main.minimal)
        {
            var occluder = MainUI.CreateImageRect(MainUI.mainUI.transform);
            // The image made here becomes the box's own main image; Start adds the separate
            // backdrop.
            var output = occluder.gameObject.AddComponent<MessageBox>();
            output.popUpType = PopUpType.MiniMenu;
            output.actions = actionsList;
            return (output);
        }

        return (null);
    }

    public static MessageBox QuickMessageBox(string msg = "Some message")
    {
        if (!Main.minimal)
        {
            var occluder = MainUI.CreateImageRect(MainUI.mainUI.transform);
            var output = occluder.gameObject.AddComponent<MessageBox>();
            // popUpType is left at its default, DiscardMessage.
            output.messageText = msg;
            return(output);
        }
        return(null);
    }

    /// <summary>
    /// Must be run with StartCoroutine. After the wait it shows nothing if the main UI no longer
    /// exists.
    /// </summary>
    public static IEnumerator MessageBoxDelayed(float delay, string msg)
    {
        yield return new WaitForSeconds(delay);

        if (!Main.minimal)
        {
            if (MainUI.mainUI != null)
            {
                MessageBox.QuickMessageBox(msg);
            }
        }

        yield return null;
    }
}

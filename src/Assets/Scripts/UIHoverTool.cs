/*
 * Forwards EventSystem pointer enter and exit events on this UI object to the HoverCommands and
 * ExitCommands delegates; with no subscribers an event does nothing.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class UIHoverTool : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void HoverMultiDelegate();
    public HoverMultiDelegate HoverCommands;

    public delegate void ExitMultiDelegate();
    public ExitMultiDelegate ExitCommands;

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (HoverCommands != null) HoverCommands();
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (ExitCommands != null) ExitCommands();
    }
}

/*
 * On pointer hover, selects this element, or selectOtherSelectable when it is set, through the
 * EventSystem, but only when no selection change is already under way and this element is
 * interactable. On deselect it sends a pointer exit to the same target, clearing its hover state.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class SelectHighlightElementUI : MonoBehaviour, IPointerEnterHandler, IDeselectHandler
{
    private Selectable mySelectable;
    public Selectable selectOtherSelectable;

    public void Awake()
    {
        mySelectable = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!EventSystem.current.alreadySelecting && mySelectable.IsInteractable())
        {
            if (selectOtherSelectable == null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(selectOtherSelectable.gameObject);
            }
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (selectOtherSelectable == null)
        {
            mySelectable.OnPointerExit(null);
        }
        else
        {
            selectOtherSelectable.OnPointerExit(null);
        }
    }
}

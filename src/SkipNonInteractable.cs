using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Put on a button that can't be used: when menu navigation lands on it, the selection moves on
/// in the same direction (or back where it came from).
/// </summary>
[RequireComponent(typeof(Selectable))]
public class SkipNonInteractable : MonoBehaviour, ISelectHandler
{
    private Selectable selectable;

    void Awake()
    {
        selectable = GetComponent<Selectable>();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!selectable || selectable.interactable || !EventSystem.current)
        {
            return;
        }
        Selectable next = selectable.FindSelectableOnDown();
        if (!next || next == selectable)
        {
            next = selectable.FindSelectableOnUp();
        }
        if (next && next != selectable)
        {
            EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }
}

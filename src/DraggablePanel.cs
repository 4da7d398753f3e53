/*
 * Moves this object by each drag event's pointer delta.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggablePanel : MonoBehaviour, IDragHandler
{
    public void OnDrag(PointerEventData eventData)
    {
		transform.Translate(eventData.delta);
    }
}

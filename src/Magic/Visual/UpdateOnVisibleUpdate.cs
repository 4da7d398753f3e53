/*
 * Calls the linked component's UpdateVisible in every Update, but only while that linked component
 * is enabled.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class UpdateOnVisibleUpdate : UpdateOnVisibleUpdater
    {
        private void Update()
        {
            if (this.link.enabled)
            {
                this.link.UpdateVisible();
            }
        }
    }
}

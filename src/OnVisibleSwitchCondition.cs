/*
 * Adds GameObject and Renderer checks to ReferenceSwitchCondition. A GameObject counts when any
 * renderer on it or its children is visible, and a Renderer counts when Unity reports it visible
 * to some camera.
 */
using Magic.Helpers;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Give this to the camera and links renderers to it to enable connected switch only if renderers are visibles.
/// </summary>
public class OnVisibleSwitchCondition : ReferenceSwitchCondition
{
  public override Type[] CompatibleTypes => compatibleTypes;

  private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Renderer) };

  public override void OnEnable()
  {
    this.respectsConditionCallback[typeof(GameObject)] = obj => this.GameObjectRespectsCondition(obj as GameObject);
    this.respectsConditionCallback[typeof(Renderer)] = obj => this.RendererRespectsCondition(obj as Renderer);
    base.OnEnable();
  }

  private bool GameObjectRespectsCondition(GameObject go)
  {
    if (go == null)
    {
      return false;
    }

    var renderers = go.GetComponentsInChildren<Renderer>();
    // An object with no renderers at all is treated as not visible.
    if (!renderers.Any())
    {
      return false;
    }
    
    return renderers.AnyCustom(this.RendererRespectsCondition);
  }

  private bool RendererRespectsCondition(Renderer render)
  {
    if (render == null)
    {
      return false;
    }

    // Unity sets isVisible from the last rendering, so the result lags by a frame at most.
    return render.isVisible;
  }
}

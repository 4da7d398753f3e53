/*
 * Keeps the first component to run Awake as the instance and destroys the GameObject of any later
 * one 0.1 seconds afterwards. The static field is not generic, so all subclasses share one slot.
 */
using System;
using Magic.Helpers;
using UnityEngine;
using Object = System.Object;

[ExecuteInEditMode]
public abstract class Singleton : MonoBehaviour 
{
   private static UnityEngine.Object _instance;
   public static UnityEngine.Object singleton
   {
      get
      {
         return _instance;
      }
   }

   public virtual void Awake()
   {
      if (_instance == null)
      {
         _instance = this;
      }
      else
      {
         MagicUtility.RunAfter(this, DestroySelf, 0.1f);
      }
   }

   private void DestroySelf()
   {
      MagicGameObject.Destroy(gameObject);
   }
}

/*
 * Holds two singleton bases without ExecuteInEditMode. The generic one keeps a per-T slot that
 * each Awake overwrites and exposes it through two identical getters. The non-generic one keeps
 * the first instance and destroys later ones after 0.1 seconds, using a static field separate from
 * Singleton's.
 */
using System;
using Magic.Helpers;
using UnityEngine;
using Object = System.Object;


public abstract class SingletonNoEdit<T> : MonoBehaviour where T: SingletonNoEdit<T>
{
   private static T _instance;
   public static T singleton
   {
      get
      {
         return _instance;
      }
   }

   public static T singletonNoGet
   {
      get
      {
         return _instance;
      }
   }

   public virtual void Awake()
   {
      _instance = this as T;
   }

   public static void FindInstanceInScene()
   {
      // FindObjectOfType only returns active objects, so an inactive instance leaves the slot
      // null, and unlike SingletonMagic nothing is logged.
      _instance = FindObjectOfType(typeof(T)) as T;
      if (_instance != null)
      {
         _instance.Awake();
      }
   }
}

public abstract class SingletonNoEdit : MonoBehaviour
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

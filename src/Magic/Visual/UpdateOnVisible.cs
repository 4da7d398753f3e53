/*
 * Base component that runs a subclass's UpdateVisible only while at least one watched renderer is
 * visible, or all the time when always is set. Start attaches UpdateOnVisibleChild components to
 * renderers, or a VisibleCustomCulling sphere, which raise and lower visibleRendererCounter. The
 * counter's setter starts updates when it goes from 0 to positive and stops them when it returns
 * to 0. Updates run either through an updater component that InitUpdater creates for the chosen
 * mode or, when there is none, through UpdateCoroutine. coroutineIsEnable records whether a driver
 * is running, so that OnEnable, Start and the setter do not start a second one.
 */
using System.Collections;
using System;
using Magic.Helpers;
using Magic.Tools;
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{


    /// <summary>
    /// Update only when visible by camera
    /// need a renderer in gameobject or childs 
    /// </summary>
    [System.Serializable]
    public class UpdateOnVisible : MonoBehaviour, UpdateOnVisibleInterface
    {
        /// <summary>
        /// Chooses the update loop. VisibilityActivator gets no updater and no updates; only the
        /// visibility callbacks fire.
        /// </summary>
        [SerializeField] protected eMode mode;
        public bool getAllRenderer = true;

        [Header("Update On Visible")]
        public bool always;
        public float cullingRadius = 10;
        public Vector3 cullingPosition;

        public Action OnEnableVisible;
        public Action OnDisableVisible;
        public Action _OnBecameVisible;
        public Action _OnBecameInvisible;
        public UpdateOnVisibleUpdater updater;



        public int visibleRendererCounter
        {
            get
            {
                // Negative stored values read back as 0.
                if (_visibleRendererCounter < 0)
                {
                    _visibleRendererCounter = 0;
                }
                return _visibleRendererCounter;
            }
            set
            {
                // With always set, visibility changes are ignored entirely, so neither the counter
                // nor the visibility callbacks change.
                if (always)
                    return;

                if (_visibleRendererCounter < 0)
                {
                    _visibleRendererCounter = 0;
                }

                // Negative values are clamped to 0, so an extra invisible event cannot push the
                // count below zero.
                if (value < 0)
                {
                    value = 0;
                }

                // Only the transitions matter. Example: two renderers become visible (0 to 1
                // starts updates, then 2); one hides (1, nothing happens); the other hides (0,
                // updates stop).
                if (_visibleRendererCounter == 0 && value > 0)
                {
                    if (mode == eMode.Update || mode == eMode.LateUpdate || mode == eMode.FixedUpdate)
                    {
                        // Unity cannot start a coroutine on an inactive GameObject, and a running
                        // driver must not be duplicated.
                        if (gameObject.activeInHierarchy
                            && !this.coroutineIsEnable)
                        {
                            if (updater)
                            {
                                updater.enabled = true;
                                // Besides enabling the updater, this runs one update immediately.
                                UpdateVisible();
                            }
                            else
                            {
                                StartCoroutine(this.UpdateCoroutine());
                            }
                            this.coroutineIsEnable = true;
                        }
                    }

                    if (_OnBecameVisible != null)
                        _OnBecameVisible();

                }
                else if (_visibleRendererCounter > 0 && value == 0)
                {
                    if (mode == eMode.Update || mode == eMode.LateUpdate || mode == eMode.FixedUpdate)
                    {
                        if (updater)
                        {
                            updater.enabled = false;
                        }
                        else
                        {
                            // This stops every coroutine running on this behaviour, not only
                            // UpdateCoroutine.
                            StopAllCoroutines();
                        }
                        this.coroutineIsEnable = false;
                    }
                    if (_OnBecameInvisible != null)
                        _OnBecameInvisible();
                }

                // The new value is stored only after the transition checks, which compare it with
                // the old value.
                _visibleRendererCounter = value;
            }
        }

        private int _visibleRendererCounter;

        private bool coroutineIsEnable;

        protected VisibleCustomCulling visibleCustomCulling;

        /// <summary>
        /// The yield instructions are created once and reused on every loop iteration.
        /// </summary>
        private readonly WaitForFixedUpdate waitF = new WaitForFixedUpdate();

        private readonly WaitForEndOfFrame wait = new WaitForEndOfFrame();

        /// <summary>
        /// Set when dependencies were added by AddDependencies(true); Start then skips adding them
        /// again.
        /// </summary>
        public bool isFinalized = false;

        public bool isCullingGrid = false;

        /// <summary>
        /// Makes Start run only once, since OnEnable calls Start as well.
        /// </summary>
        private bool iStarted;

        public virtual void StartVisible() { }

        public virtual void UpdateVisible() { }

        public virtual void OnEnable()
        {
            if (always && !this.coroutineIsEnable)
            {
                // Start may already have started the driver, so the flag is checked again before
                // starting one.
                Start();
                if (!this.coroutineIsEnable)
                {
                    if (updater)
                    {
                        updater.enabled = true;
                        UpdateVisible();
                    }
                    else
                    {
                        StartCoroutine(this.UpdateCoroutine());
                    }
                    this.coroutineIsEnable = true;
                }
            }

            // On re-enable while still counted as visible, the update driver is restarted for the
            // modes that have one.
            if (visibleRendererCounter > 0)
            {
                if (mode == eMode.Update || mode == eMode.LateUpdate || mode == eMode.FixedUpdate)
                {
                    Start();
                    if (!this.coroutineIsEnable)
                    {
                        if (updater)
                        {
                            updater.enabled = true;
                            UpdateVisible();
                        }
                        else
                        {
                            StartCoroutine(this.UpdateCoroutine());
                        }
                        this.coroutineIsEnable = true;
                    }
                }
            }

            if (OnEnableVisible != null)
                OnEnableVisible();

        }

        public virtual void OnDisable()
        {
            if (OnDisableVisible != null)
                OnDisableVisible();

            // The flag is reset when this object or a parent was deactivated, since Unity stops
            // its coroutines then (a plain disable of the component does not).
            if (!gameObject.activeInHierarchy)
                this.coroutineIsEnable = false;
        }

        [ContextMenu("UpdateCulling")]
        public void UpdateCulling()
        {
            // Removes every VisibleCustomCulling on this object without adding a new one.
            VisibleCustomCulling[] culls = gameObject.GetComponents<VisibleCustomCulling>();
            foreach (var cull in culls)
            {
                MagicGameObject.Destroy(cull);
            }
        }

        public virtual void Start()
        {
            if (iStarted) return;
            iStarted = true;

            // Finalized objects already received their dependencies, and culling-grid objects are
            // skipped.
            if (!isFinalized && !isCullingGrid)
            {
                AddDependencies(false);
            }

            // With always set, updates begin at once. Otherwise only StartVisible and the enable
            // callback run here, and updates wait for the counter to rise.
            if (always)
            {
                StartVisible();
                if (!this.coroutineIsEnable)
                {
                    if (updater)
                    {
                        updater.enabled = true;
                        UpdateVisible();
                    }
                    else
                    {
                        StartCoroutine(this.UpdateCoroutine());
                    }

                    this.coroutineIsEnable = true;
                }
            }
            else
            {
                StartVisible();

                if (OnEnableVisible != null)
                    OnEnableVisible();

            }
        }

        public void AddDependencies(bool isBuild)
        {
            // Marking the object finalized keeps Start from adding a second set of child
            // components later.
            if (isBuild)
                isFinalized = true;

            SetCulling(isBuild);

            // Each renderer found under this object, including one on the object itself, gets an
            // UpdateOnVisibleChild that reports its visibility.
            if (getAllRenderer)
            {
                var rends = gameObject.GetComponentsInChildren<Renderer>();
                foreach (var r in rends)
                {
                    AddChildComponent(r.gameObject, this, isBuild);
                }
            }
        }

        public void SetCulling(bool isBuild)
        {
            // Used only when getAllRenderer is off. A positive radius selects a custom culling
            // sphere; otherwise this object's own renderer alone is watched.
            if (!getAllRenderer)
            {
                if (cullingRadius > 0)
                {
                    visibleCustomCulling = gameObject.AddComponent<VisibleCustomCulling>();
                    visibleCustomCulling.Initialize(cullingRadius, cullingPosition, this);
                }
                else
                {
                    var rend = gameObject.GetComponent<Renderer>();
                    if (rend)
                    {
                        AddChildComponent(gameObject, this, isBuild);
                    }
                }
            }
        }

        public void InitUpdater()
        {
            // Outside play mode, existing updaters are removed first, so repeated calls leave only
            // one. In play mode, a new one is added on each call.
            if (!Application.isPlaying)
                DestroyAllUpdaters();

            CreateUpdater();
        }

        void CreateUpdater()
        {
            switch (this.mode)
            {
                case eMode.Update:
                    this.updater = gameObject.AddComponent<UpdateOnVisibleUpdate>();
                    this.updater.link = this;
                    // The updater starts disabled and is switched on when updates should begin.
                    this.updater.enabled = false;
                    break;
                case eMode.VisibilityActivator:
                    break;
                case eMode.LateUpdate:
                    this.updater = gameObject.AddComponent<UpdateOnVisibleLateUpdate>();
                    this.updater.link = this;
                    this.updater.enabled = false;
                    break;
                case eMode.FixedUpdate:
                    this.updater = gameObject.AddComponent<UpdateOnVisibleFixedUpdate>();
                    this.updater.link = this;
                    this.updater.enabled = false;
                    break;
                default:
                    break;
            }
        }

        void DestroyAllUpdaters()
        {
            this.updater = null;
            foreach (var updater in GetComponents<UpdateOnVisibleUpdater>())
            {
                DestroyImmediate(updater);
            }
        }

        public void OnDestroy()
        {
            // Passes each VisibleCustomCulling on this object to MagicGameObject.Destroy when this
            // component is destroyed.
            VisibleCustomCulling[] culls = gameObject.GetComponents<VisibleCustomCulling>();
            foreach (var cull in culls)
            {
                MagicGameObject.Destroy(cull);
            }
        }

        public static void AddChildComponent(GameObject go, UpdateOnVisible UpdateOnVisibleManager, bool isBuild)
        {
            // Linking the child to the manager lets its visibility callbacks change the manager's
            // counter.
            var child = go.AddComponent<UpdateOnVisibleChild>();
            child.upvis = UpdateOnVisibleManager;
        }

        protected enum eMode
        {
            Update,
            VisibilityActivator,
            LateUpdate,
            FixedUpdate
        }

        /// <summary>
        /// The loop runs until it is stopped. While the component is disabled it skips
        /// UpdateVisible but keeps waiting. The LateUpdate mode resumes at the end of the frame,
        /// after rendering.
        /// </summary>
        public IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                if (this.enabled)
                {
                    this.UpdateVisible();
                }
                switch (this.mode)
                {
                    case eMode.Update:
                        yield return null;
                        break;
                    case eMode.LateUpdate:
                        yield return wait;
                        break;
                    case eMode.FixedUpdate:
                        yield return waitF;
                        break;
                    default:
                        yield return null;
                        break;
                }
            }
        }
    }

    public interface UpdateOnVisibleInterface
    {
        void UpdateVisible();

        void StartVisible();
    }
}

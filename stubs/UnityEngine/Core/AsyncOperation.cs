// Stand-in for the engine's AsyncOperation: progress, isDone, allowSceneActivation and the completed event.
using System;

namespace UnityEngine
{
    public partial class AsyncOperation
    {
        private bool m_IsDone;
        private float m_Progress;
        private bool m_AllowSceneActivation = true;
        private Action<AsyncOperation> m_Completed;

        public AsyncOperation()
        {
        }

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }

        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        // Called on completion; a handler added after completion is called at once, as in the engine.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                {
                    value(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove { m_Completed -= value; }
        }

        internal void SetProgress(float value)
        {
            m_Progress = value;
        }

        // For the stand-ins: marks the operation done (progress 1) and raises `completed`.
        internal void Complete()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> handler = m_Completed;
            m_Completed = null;
            if (handler != null)
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

/*
 * Measures frames per second in a coroutine and exposes it, with memory readings from the
 * profiler, through static properties that any code can read.
 */
using System.Collections;
using Debug = UnityEngine.Debug; 
using UnityEngine;
using UnityEngine.Profiling;

public class PerfTracker : MonoBehaviour {

    private static float _curFPS = 0;
    public static float FPS{get{return _curFPS;} private set{_curFPS = value;}}
    /// <summary>
    /// Byte counts are scaled by 0.000001, so these report millions of bytes.
    /// </summary>
    public static float RAM{get{ return Profiler.GetTotalAllocatedMemoryLong()*0.000001f;}}
    public static float MemoryUsed{get{ return Profiler.usedHeapSizeLong*0.000001f;}}
    public static float Mono{get{ return Profiler.GetMonoUsedSizeLong()*0.000001f;}}
    private WaitForSeconds waitForSeconds;
    private float timerLog;
    public float _updateInterval = 0.5f;
    public float logInterval = 10;

    void Start()
	{
		// Created once here, so changing _updateInterval after Start does not change the sampling
		// period.
		waitForSeconds = new WaitForSeconds(_updateInterval);
		StartCoroutine(UpdatePerf());
    }
    void OnDisable()
    {
        StopAllCoroutines();
    }
    private IEnumerator UpdatePerf()
	{
        while (true)
		{
            int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			yield return waitForSeconds;
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            timerLog += timeSpan;
            if(timerLog > logInterval)
            {
                timerLog = 0;
            }
            int frameCount = Time.frameCount - lastFrameCount;
            // Frames divided by real seconds over the last interval. For example, 30 frames in 0.5
            // s gives 60.
            FPS = (frameCount/timeSpan);
        }
    }
}

using UnityEngine;

public class UnscaledParticle : MonoBehaviour
{
	private double lastTime;

	ParticleSystem particle;
	void Awake()
	{
		particle = GetComponent<ParticleSystem>();
	}
	// Use this for initialization
	void Start () 
	{
		lastTime = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Real elapsed time since the last frame, independent of Time.timeScale. The first frame
		// measures from Start.
		var dt = Time.realtimeSinceStartup - (float)lastTime;
		particle.Simulate(dt, true, false);
		lastTime = Time.realtimeSinceStartup;
	}
}

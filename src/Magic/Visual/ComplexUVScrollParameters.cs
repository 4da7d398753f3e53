/*
 * Animates three shader floats on this object's material while it is visible: two distortion
 * offsets half a cycle apart, and a blend value that goes from 1 to 0 and back to 1 over each
 * cycle.
 */
using UnityEngine;

namespace Magic.Visual{
	[ExecuteInEditMode]
	public class ComplexUVScrollParameters : UpdateOnVisible
	{

		
		public float distorsionIntensity  = 0.7f;
		public float speed = 1.5f;
		public bool timeScaleDependent = true;
		
		private MeshRenderer meshRenderer;
		
		
		private int idDistorsionA;
		private int idDistorsionB;
		private int idAlphaAB;
		
		public void Awake()
		{
			getAllRenderer = GetComponent<Renderer>();
		}
		
		public override void StartVisible()
		{
			idDistorsionA = Shader.PropertyToID("_DistorsionA");
			idDistorsionB = Shader.PropertyToID("_DistorsionB");
			idAlphaAB     = Shader.PropertyToID("_AlphaAB");
			
			meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer == null) {enabled = false;return;}
		}

		public override void UpdateVisible ()
		{

			// The cycle advances at speed*0.1 per second, so speed 1.5 repeats about every 6.7 s.
			float time = ((timeScaleDependent ? Time.time : Time.unscaledTime)  * speed*0.1f)%1f;
			AnimateMaterialValue(meshRenderer.material,time);
		}
		
		void AnimateMaterialValue(Material mat,float time)
		{
			
			mat.SetFloat(idDistorsionA, time * distorsionIntensity);
			mat.SetFloat(idDistorsionB, ((time + 0.5f)%1f) * distorsionIntensity);
			
			// The blend is 1 when DistorsionA wraps to 0 and 0 when DistorsionB wraps, at time
			// 0.5.
			float alphaAB = time < 0.5f ? Mathf.Lerp(1.0f, 0.0f, time*2f) : Mathf.Lerp(0.0f, 1.0f, (time-0.5f)*2f);
			mat.SetFloat(idAlphaAB, alphaAB);
			
		}
	}
}

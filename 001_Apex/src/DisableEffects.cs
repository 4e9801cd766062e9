/*
 * Turns off listed visual effects when the quality level or the measured framerate calls for it.
 * Effects dropped for low framerate are saved in PlayerPrefs under "Disable" plus the effect name,
 * so Start turns them off again on later runs before doing anything else. Start then removes this
 * component if every listed effect is saved as off. Otherwise it disables effects whose MinQuality
 * is above the current quality, adds a SelectiveGlow at HIGH quality or swaps glow shaders out
 * below it, and starts the framerate monitor. Update only counts frames for that monitor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DisableEffects : MonoBehaviour
{
	public float FpsTarget = 30;

	public int ConsecutiveFailuresThreshold = 3;

	public QualityControlledEffect[] Features;

	[Serializable]
	public class QualityControlledEffect
	{
		public string EffectName;
		public Quality.GameQuality MinQuality;
	}

	/// <summary>
	/// Latest reading from MonitorFramerate; zero until the first reading, about a second after
	/// Start.
	/// </summary>
	public float FPS { get; private set; }
	public bool Fake;

	public Shader[] ShaderReferences;

	/// <summary>
	/// Frames counted by Update since the last reading; MonitorFramerate divides it by elapsed time
	/// and then zeroes it.
	/// </summary>
	private int _frameCount;

	public void Start()
	{
		SetInitialState();

		// With an empty Features array this is also true, so the component removes itself at once.
		if (IsAllDisabled())
		{
			Destroy(this);
			return;
		}

		foreach (QualityControlledEffect effect in Features)
		{
			if (!Quality.IsAtLeast(effect.MinQuality))
			{
				DisableFeature(effect.EffectName);
			}
		}

		AddGlow();
		StartCoroutine(MonitorFramerate());
	}

	private bool AddGlow()
	{
		if(!Quality.IsAtLeast(Quality.GameQuality.HIGH))
		{
			ResetGlow();
			return false;
		}

		var component = gameObject.AddComponent<SelectiveGlow>();
		component.UseFastBlur			= true;
		component.SampleDivision		= 3;
		component.iterations			= 4;
		component.blurSpread			= 0.235f;
		component.Intensity				= 3.0f;
		component.compositeShader		= Shader.Find("Hidden/Composite Selective Glow");
		component.renderGlowShader 		= Shader.Find("Hidden/Render Selective Glow");
		component.blurShader 			= Shader.Find("Hidden/HeathenBlurConeTap");
		component.fastBlurShader 		= Shader.Find("Hidden/_HeathenFastBlur");
		return true;
	}

	private void ResetGlow()
	{
		// On every renderer in the scene, replaces the two glow shaders with non-glow ones. Null
		// or shaderless materials are skipped before the Add, so they drop out of the renderer's
		// material list.
		foreach( Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>() )
		{
			List<Material> materials = new List<Material>();
			for( int i = 0; i < renderer.sharedMaterials.Length; ++i )
			{
				Material material = renderer.sharedMaterials[i];
				if( material == null || material.shader == null ){
					continue;
				}else if( material.shader.name == "Heathen/Glow/Mobile/Diffuse" )
				{
					material.shader = Shader.Find("Self-Illumin/Diffuse");
				}else if( material.shader.name == "Team Chaos/Glow Cutout Unlit" ){
					material.shader = Shader.Find("Team Chaos/Transparent Cutout Unlit");
				}
				materials.Add(material);
			}
			renderer.sharedMaterials = materials.ToArray();
		}
	}

	public void Update()
	{
		_frameCount++;
	}

	private void ResetState()
	{
		foreach(QualityControlledEffect effect in Features)
		{
			// With these keys cleared, the next Start applies only quality-based disabling.
			PlayerPrefs.DeleteKey("Disable"+effect.EffectName);
		}
	}

	private void SetInitialState()
	{
		foreach(QualityControlledEffect effect in Features)
		{
			if(PlayerPrefs.HasKey("Disable"+effect.EffectName))
			{
				DisableFeature(effect.EffectName);
			}
		}
	}

	private bool IsAllDisabled()
	{
		bool disabled = true;
		foreach (QualityControlledEffect effect in Features)
		{
			if (!PlayerPrefs.HasKey("Disable"+effect.EffectName))
			{
				disabled = false;
				break;
			}
		}
		return disabled;
	}

	/// <summary>
	/// Takes an FPS reading about once a second. After more than ConsecutiveFailuresThreshold
	/// readings in a row below FpsTarget (4 with the default 3), it disables the next feature in
	/// Features order and saves its key, so later runs start with it off. Fake makes every reading
	/// count as low.
	/// </summary>
	private IEnumerator MonitorFramerate()
	{
		var featureQueue = new Queue<string>();
		foreach (QualityControlledEffect feature in Features)
		{
			featureQueue.Enqueue(feature.EffectName);
		}

		float time = Time.realtimeSinceStartup;
		var wait = new WaitForSeconds(1);
		yield return wait;

		int belowTarget = 0;
		while (true)
		{
			// Real time is not scaled by Time.timeScale. For example, 27 frames over 1.05 seconds
			// gives about 25.7, which is below the default target of 30.
			FPS = _frameCount/(Time.realtimeSinceStartup - time);
			time = Time.realtimeSinceStartup;
			_frameCount = 0;

			// Readings are still taken when quality is not automatic, but nothing is counted or
			// disabled.
			if (Quality.IsAutomatic)
			{
				if (FPS < FpsTarget || Fake)
				{
					belowTarget++;
					if (belowTarget > ConsecutiveFailuresThreshold)
					{
						string feature = featureQueue.Dequeue();
						PlayerPrefs.SetInt("Disable"+feature, 1);
						DisableFeature(feature);
						belowTarget = 0;
						// After the last feature goes, the component removes itself, which also
						// ends this coroutine.
						if (featureQueue.Count == 0)
						{
							Destroy(this);
						}
					}
				}
				else
				{
					belowTarget = 0;
				}
			}
			yield return wait;
		}
	}

	protected virtual void DisableFeature(string feature)
	{
		if(feature == "SelectiveGlow")
		{
			foreach( Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>() )
			{
				List<Material> materials = new List<Material>();
				for( int i = 0; i < renderer.sharedMaterials.Length; ++i )
				{
					Material material = renderer.sharedMaterials[i];
					if( material == null || material.shader == null ){
						continue;
					}else if( material.shader.name == "Heathen/Glow/Mobile/Diffuse" )
					{
						material.shader = Shader.Find("Self-Illumin/Diffuse");
					}else if( material.shader.name == "Team Chaos/Glow Cutout Unlit" ){
						material.shader = Shader.Find("Team Chaos/Transparent Cutout Unlit");
					}
					materials.Add(material);
				}
				renderer.sharedMaterials = materials.ToArray();
			}
		}
		
		// Looks the component up by type name, so EffectName must match a component class on this
		// object. SelectiveGlow also has its glow shaders swapped out first, as in ResetGlow.
		MonoBehaviour component = this.GetComponent(feature) as MonoBehaviour;
		if (component != null)
		{
			Destroy(component);
		}
		else
		{
			Debug.LogWarning(string.Format("Feature {0} not found", feature));
		}
	}
}

/*
 * Shakes each camera that carries this component. Every instance registers in a static list, and
 * the static Screenshake and Stop calls reach all of them. Adding shake raises an intensity that
 * LateUpdate decays at a fixed rate and clamps to 0..1. LateUpdate turns it into a field-of-view
 * punch plus Perlin-noise offsets of position and rotation around a baseline captured when shaking
 * starts from rest. When intensity reaches zero the component disables itself, while stop restores
 * the baseline at once. Tuning comes from ScreenShakeConstants.Instance, scaled per camera by
 * _shakeScaler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//put this script on the camera that you want to screenshake, scripters can call Screenshake at any point to screenshake on all cameras with this script on them
public class ScreenShake : MonoBehaviour
{
	static List<ScreenShake> screenshakeInstances = new List<ScreenShake>();
	/// <summary>
	/// Shared by all instances and set once from Time.time by the first Start, so every camera
	/// follows the same noise curves.
	/// </summary>
	static float seed = -1;

	Camera cam;
	float initialFOV;
	Vector3 initialPos;
	Quaternion initialRotation;
	Quaternion offsetRotation;
	/// <summary>
	/// Set by dynamicCameraAdded. While true, LateUpdate re-derives the baseline from the current
	/// position minus the last shake offset, so camera movement made elsewhere is kept.
	/// </summary>
	bool initialPositionChanging;
	Vector3 shakeOffset = Vector3.zero;
	bool shaking;
	float intensity;

	[SerializeField]
	float _shakeScaler = 1;

	Vector3 velocity = Vector3.zero;

	void Awake()
	{
		screenshakeInstances.Add(this);
		cam = GetComponent<Camera>();
	}

	void Start()
	{
		initialPos = transform.localPosition;
		initialRotation = transform.rotation;
		offsetRotation = transform.rotation;

		initialFOV = cam.fieldOfView;
		if(seed < 0)
		{
			seed = Time.time;
		}
		initialPositionChanging = false;
	}

	void LateUpdate()
	{
		// A zero time scale freezes the shake in place.
		if(shaking && Time.timeScale != 0)
		{
			if(initialPositionChanging)
			{
				initialPos = transform.localPosition - shakeOffset;
			}

			if(intensity == 0)
			{
				// shaking stays true here, but AddScreenshake treats a disabled component as at
				// rest and captures a fresh baseline.
				enabled = false;
				return;
			}
	
			intensity -= ScreenShakeConstants.Instance.decayPerSecond*Time.deltaTime;
			// Added shakes can push intensity above 1, and the clamp caps it. For example, 0.7
			// plus 0.6 usually becomes 1 after this frame's decay.
			intensity = Mathf.Clamp01(intensity);
	
	
			cam.fieldOfView = initialFOV + Mathf.Lerp(0.0f, ScreenShakeConstants.Instance.maxScreenPunch, intensity);
	
			// Noise in 0..1 is mapped to -1..1. Each axis uses a different seed offset, so the
			// axes move independently.
			float panX = ((Mathf.PerlinNoise(seed, Time.time*ScreenShakeConstants.Instance.shakeSpeed)*2)-1);
			float panY = ((Mathf.PerlinNoise(seed+1, Time.time*ScreenShakeConstants.Instance.shakeSpeed)*2)-1);
			// With intensity 0.5 and intensityPower 2, the shake factor is 0.25, which is then
			// multiplied by maxOffset and _shakeScaler.
			float newShake = Mathf.Pow(intensity, ScreenShakeConstants.Instance.intensityPower);
			panX *= newShake*ScreenShakeConstants.Instance.maxOffset*_shakeScaler;
			panY *= newShake*ScreenShakeConstants.Instance.maxOffset*_shakeScaler;
			transform.localPosition = new Vector3(initialPos.x+panX, initialPos.y+panY, initialPos.z);
			shakeOffset = new Vector3(panX, panY, 0);
	
			float rotX = ((Mathf.PerlinNoise(seed+2, Time.time*ScreenShakeConstants.Instance.shakeSpeed)*2)-1)*newShake*ScreenShakeConstants.Instance.maxRotation.x;
			float rotZ = ((Mathf.PerlinNoise(seed+4, Time.time*ScreenShakeConstants.Instance.shakeSpeed)*2)-1)*newShake*ScreenShakeConstants.Instance.maxRotation.z;
			float rotY = ((Mathf.PerlinNoise(seed+3, Time.time*ScreenShakeConstants.Instance.shakeSpeed)*2)-1)*newShake*ScreenShakeConstants.Instance.maxRotation.y;
			Vector3 newRotation = initialRotation.eulerAngles;
			newRotation.x += rotX*_shakeScaler;
			newRotation.y += rotY*_shakeScaler;
			newRotation.z += rotZ*_shakeScaler;
			transform.rotation = Quaternion.Euler(newRotation);
		}
	}

	void OnDestroy()
	{
		screenshakeInstances?.Remove(this);
	}

	public void screenShakeHelper(float intensity, float delay)
	{
		if(delay == 0.0f)
		{
			AddScreenshake(intensity);
		}
		else
		{
			StartCoroutine(DelayedScreenshakeRoutine(intensity, delay));
		}
	}

	void AddScreenshake(float intensity)
	{
		// Only a shake that starts from rest captures the baseline, so stacking shakes never
		// records an already shaken pose.
		bool fromRest = !enabled || !shaking;
		shaking = true;
		this.intensity += intensity;
		if(fromRest)
		{
			enabled = true;
			shakeOffset = Vector3.zero;
			initialPos = transform.localPosition;
			initialRotation = transform.rotation;
			initialFOV = cam.fieldOfView;
		}
	}

	public void stop()
	{
		if(shaking && enabled)
		{
			// Subtracts the offset rather than restoring initialPos, so other movement since the
			// last frame is kept.
			transform.localPosition -= shakeOffset;
			transform.rotation = initialRotation;
			cam.fieldOfView = initialFOV;
			shakeOffset = Vector3.zero;
		}
		shaking = false;
		intensity = 0;
		enabled = false;
	}

	public static void Stop()
	{
		// Without a main camera, no instance is stopped.
		if(Camera.main == null)
		{
			return;
		}

		for(int i = 0; i < screenshakeInstances.Count; i++)
		{
			screenshakeInstances[i].stop();
		}
	}

	public static void Screenshake(float intensity, float delay = 0)
	{
		if(intensity == 0)
		{
			return;
		}

		for(int i = 0; i < screenshakeInstances.Count; i++)
		{
			screenshakeInstances[i].screenShakeHelper(intensity, delay);
		}
	}

	public static void dynamicCameraAdded()
	{
		GameObject cameraObj = Camera.main.gameObject;
		ScreenShake camScreenShake = cameraObj.GetComponent<ScreenShake>();
		if(camScreenShake != null)
		{
			camScreenShake.initialPositionChanging = true;//this set init position in late update when it is done changing
		}
	}

	IEnumerator DelayedScreenshakeRoutine(float intensity, float delay)
	{
		float timer = 0;
		while(timer < delay)
		{
			// Counts scaled time, so pausing the game also delays the shake.
			timer += Time.deltaTime;
			yield return null;
		}
		AddScreenshake(intensity);
	}
}

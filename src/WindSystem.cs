/*
 * Keeps a slowly drifting global wind direction and samples the wind at world positions, for
 * bending plants and pushing objects. Start sets the static instance, a random direction and a
 * fixed cloud angle. FixedUpdate then adds a small Perlin-noise offset to the direction on each
 * physics step. The static helpers read their tuning values through the instance, so Start must
 * run before any of them is called. Each sample combines a scrolling noise value and a gust noise
 * value into a strength, then scales that strength by object size.
 */
using System;
using UnityEngine;

public class WindSystem : MonoBehaviour {
	
	public float baseWindStrength = 0.2f;
	public float windStrength = 1f;
	public float noiseScale = 0.1f;
	public float gustFrequency = 2f;
	public float gustStrength = 1f;

	public float gustMinRot = 1f;
	public float gustMaxRot = 6f;

	public float directionChangeSpeed = 0.1f;
	public float timeScale = 0.5f;

	public float noiseMovementSpeed = 0.5f;
	public static float WindStrength => instance.windStrength;
	public static float NoiseScale => instance.noiseScale;
	public static float WindAngle => windAngle;
	public static float BaseWindStrength => instance.baseWindStrength;
	public static float NoiseMovementSpeed => instance.noiseMovementSpeed;
	public static float GustScale => instance.gustStrength;
	public static float GustMinRot => instance.gustMinRot;
	public static float GustMaxRot => instance.gustMaxRot;

	public static float CloudWindAngle => cloudWindAngle;

	[SerializeField]
	private static float windAngle;
	[SerializeField]
	private static float cloudWindAngle;
	public static WindSystem instance;
	// Start is called before the first frame update
	void Start()
	{
		windAngle = UnityEngine.Random.Range(0f, 360f);
		instance = this;
		cloudWindAngle = -25f;
	}

	void FixedUpdate()
	{
		// Simulate smooth, chaotic wind direction changes
		float time = Time.time * timeScale;
		float directionNoiseX = Mathf.PerlinNoise(time * directionChangeSpeed, 2.5f);
		float directionNoiseY = Mathf.PerlinNoise(time * directionChangeSpeed * 0.3f, 7.13f);
		// With noise values in 0..1, the offset lies between -0.45 and 0.45 degrees per physics
		// step. The angle is never wrapped and keeps accumulating, which the cosine and sine below
		// accept.
		float directionOffset = (directionNoiseX * 2f - 1f) * 0.3f + (directionNoiseY * 2f - 1f) * 0.15f;

		// Apply the offset
		windAngle += directionOffset;
	}
	
	public static float GetWindRotationAtPosition(Vector3 position, float tTime, float plantSize, float deltaTime, out Vector3 windAdd, Transform plantTransform = null, float rot = 0f) {

		float tX = tTime * NoiseMovementSpeed;
		float noiseScale = NoiseScale;
		float angle = WindAngle;

		// Adding the same time term to both coordinates scrolls the noise field diagonally, so
		// strong and weak patches travel across the world.
		float noiseVal = Mathf.PerlinNoise((position.x * noiseScale) + tX, (position.y * noiseScale) + tX);

		float gustOffset = tX * 0.5f; // Offset for the gust noise
		// The gust field scrolls at half the speed and with the opposite sign on y, so it does not
		// move in step with the base noise.
		float gustNoise = Mathf.PerlinNoise((position.x * GustScale) + gustOffset, (position.y * GustScale) - gustOffset); // Gust noise

		float randGust = Manager.FastLerp(GustMinRot, GustMaxRot, gustNoise);

		float x = (float)Math.Cos(angle * Mathf.Deg2Rad);
		float y = (float)Math.Sin(angle * Mathf.Deg2Rad);
		Vector2 windDir = new Vector2(x, y);

		float windStrength = BaseWindStrength + WindStrength * noiseVal * randGust;

		// Calculate movement speed adjustment
		float scale = 1f / plantSize;
		float inverseMin = 0.2f;
		float inverseMax = 1f;
		// Clamps 1 / plantSize to 0.2..1: size 2 gives 0.5, size 0.5 gives 1, and size 10 gives
		// 0.2.
		float inverseScale = scale < inverseMin ? inverseMin : scale > inverseMax ? inverseMax : scale;

		float smallPlantScale = Manager.FastLerp(0.5f, 2f, plantSize);

		// Only the x component of the direction feeds the rotation, so wind blowing straight along
		// y bends nothing.
		float windRot = (windDir.x * windStrength * 15f * inverseScale * smallPlantScale);

		// The direction already has unit length, and the Vector2 widens to a Vector3 with z = 0.
		windAdd = windStrength * inverseScale * smallPlantScale * Mathf.Deg2Rad * new Vector2(windDir.x, windDir.y).normalized;

		return windRot;
	}

	public static float GrabWindAtPos(Vector3 pos, float time, float plantSize, float deltaTime, out Vector3 windAdd, Transform plantTransform = null, float rot = 0f) {

		float windRot = GetWindRotationAtPosition(pos, time, plantSize, deltaTime, out windAdd, plantTransform, rot);

		return windRot;
	}
	
	//Get Wind Amount for objects with no rotation
	public static Vector3 GrabWindForMovement(Vector3 pos, float time, float scale, bool slowRot = true) {

		Vector3 adjustedMoveRot = GetWindMoveAtPosition(pos, time, scale, slowRot);
		
		return adjustedMoveRot;
	}

	public static Vector3 GetWindMoveAtPosition(Vector3 position, float tTime, float scale, bool slowRot){
		
		float tX = tTime * NoiseMovementSpeed;
		float noiseScale = NoiseScale;
		// slowRot uses the fixed cloud angle, -25 - 210 = -235 degrees, instead of the drifting
		// wind angle.
		float angle = slowRot ? CloudWindAngle - 210f : WindAngle;

		float noiseVal = Mathf.PerlinNoise((position.x * noiseScale) + tX, (position.y * noiseScale) + tX);

		float gustOffset = tX * 0.5f; // Offset for the gust noise
		float gustNoise = Mathf.PerlinNoise((position.x * GustScale) + gustOffset, (position.y * GustScale) - gustOffset); // Gust noise

		float randGust = Manager.FastLerp(GustMinRot, GustMaxRot, gustNoise);

		float x = (float)Math.Cos(angle * Mathf.Deg2Rad);
		float y = (float)Math.Sin(angle * Mathf.Deg2Rad);
		Vector2 windDir = new Vector2(x, y);

		float windStrength = BaseWindStrength + WindStrength * noiseVal * randGust;

		//Calculate movement speed adjustment
		float inversedScale = 1f / scale;
		float inverseMin = 0.2f;
		float inverseMax = 1f;
		float inverseScale = inversedScale < inverseMin ? inverseMin : inversedScale > inverseMax ? inverseMax : inversedScale;

		// inverseScale * scale is 1 for scales from 1 to 5, equals scale below 1, and is 0.2 *
		// scale above 5, so scale 10 gives 2.
		Vector3 windMove = windStrength * inverseScale * scale * Mathf.Deg2Rad * new Vector2(windDir.x, windDir.y).normalized;

		return windMove;
	}

}

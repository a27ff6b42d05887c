/*
 * Burst-compiled static wind sampling for jobs, using fixed constants instead of the scene
 * WindSystem's instance values. Callers pass in the time terms and the wind direction, so these
 * methods read no shared scene state. Sampling follows WindSystem: a scrolling noise value and a
 * gust noise value set a strength, which is then scaled by object size.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Mathematics;
using System.Runtime.CompilerServices;


public static class WindSystemJobSafe {

	private static readonly float windStrength = 0.15f;
	private static readonly float noiseMovementSpeed = 0.83f;
	private static readonly float noiseScale = 22f;
	private static readonly float windAngle = 0f;
	private static readonly float cloudWindAngle = 0f;
	private static readonly float gustScale = 6101f;
	private static readonly float gustMinRot = 0.17f;
	private static readonly float gustMaxRot = 1.8f;
	private static readonly float baseWindStrength = 0.04f;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[BurstCompile(FloatMode = FloatMode.Fast, FloatPrecision = FloatPrecision.Low)]
	public static float ThreadSafeGrabWindAtPos(float3 pos, float t, float halfT, float plantSize, float cosWind) {
		// t is a time offset already scaled by the caller, taking the place of WindSystem's time
		// times noise speed; halfT supplies the gust offset.
		float2 noisyPosition = new float2((pos.x * noiseScale) + t, (pos.y * noiseScale) + t);
		float noiseVal = PerlinNoiseBurst.Perlin(noisyPosition);

		float gustOffset = halfT;
		float2 gustNoisePosition = new float2((pos.x * gustScale) + gustOffset, (pos.y * gustScale) - gustOffset);
		float gustNoise = PerlinNoiseBurst.Perlin(gustNoisePosition);

		float randGust = ThreadSafeFastLerp(gustMinRot, gustMaxRot, gustNoise);

		float windStrength = baseWindStrength + WindSystemJobSafe.windStrength * noiseVal * randGust;

		// Unlike in WindSystem, the direction enters additively as 0.7 * cosWind. Size factor:
		// plantSize 4 gives 0.25 times 2 (the lerp input saturates) = 0.5, and plantSize 0.5 gives
		// 1 times 1.25 = 1.25.
		float windRot = (cosWind * 0.7f) + windStrength * 12f * math.clamp(1f / plantSize, 0.2f, 1f) * ThreadSafeFastLerp(0.5f, 2f, plantSize);

		return windRot;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[BurstCompile(FloatMode = FloatMode.Fast, FloatPrecision = FloatPrecision.Low)]
	public static float3 ThreadSafeGrabWindForMovement(float3 pos, float2 windVector, float time, float scale = 1f) {

		float3 adjustedMoveRot = ThreadSafeGetWindMoveAtPosition(pos, windVector, time, scale);

		return adjustedMoveRot;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[BurstCompile(FloatMode = FloatMode.Fast, FloatPrecision = FloatPrecision.Low)]
	private static float3 ThreadSafeGetWindMoveAtPosition(float3 position, float2 windVector, float time, float scale) {

		float2 noisyPosition = new float2((position.x * noiseScale) + time, (position.y * noiseScale) + time);
		float noiseVal = PerlinNoiseBurst.Perlin(noisyPosition);

		// Here the caller's time is used directly as the noise offset, and half of it as the gust
		// offset.
		float gustOffset = time * 0.5f; // Offset for the gust noise
		float2 gustNoisePosition = new float2((position.x * gustScale) + gustOffset, (position.y * gustScale) - gustOffset);
		float gustNoise = PerlinNoiseBurst.Perlin(gustNoisePosition);

		float randGust = ThreadSafeFastLerp(gustMinRot, gustMaxRot, gustNoise);

		float windStrength = WindSystemJobSafe.baseWindStrength + WindSystemJobSafe.windStrength * noiseVal * randGust;

		float inversedScale = 1f / scale;
		float inverseMin = 0.2f;
		float inverseMax = 1f;
		float inverseScale = inversedScale < inverseMin ? inverseMin : inversedScale > inverseMax ? inverseMax : inversedScale;

		// windVector is used as given, not normalized, so its length scales the result.
		float3 windMove = windStrength * inverseScale * scale * Mathf.Deg2Rad * new float3(windVector.x, windVector.y, 0f);
		return windMove;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[BurstCompile(FloatMode = FloatMode.Fast, FloatPrecision = FloatPrecision.Low)]
	public static float ThreadSafeFastLerp(float a, float b, float t)
	{
		// Smoothstep easing: t = 0.25 becomes 0.15625, so lerp(0.17, 1.8, 0.25) gives about 0.425
		// instead of the linear 0.578.
		t = math.saturate(t);
		// Cubic Hermite interpolation
		return math.lerp(a, b, t * t * (3 - (2 * t)));
	}

}

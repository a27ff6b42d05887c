/*
 * Declares an empty MonoBehaviour component without fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;
using System;

using Random = UnityEngine.Random;
using DG.Tweening;

public class NullVisualChecker : MonoBehaviour { 
}

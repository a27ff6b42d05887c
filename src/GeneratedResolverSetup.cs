/*
 * Declares a component with no fields or methods, so it adds no behaviour.
 */
using MessagePack;
using MessagePack.Unity.Extension;
using System.Net.NetworkInformation;
using UnityEngine;

public class GeneratedResolverSetup : MonoBehaviour
{
}

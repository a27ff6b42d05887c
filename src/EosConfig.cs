/*
 * ScriptableObject asset holding one environment's five EOS identifier strings, created from the
 * Configs/EOS menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EosConfig", menuName = "Configs/EOS")]
public class EosConfig : ScriptableObject
{
    public string productId;
    public string sandboxId;
    public string deploymentId;

    public string clientId;
    public string clientSecret;
}

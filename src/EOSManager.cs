/*
 * Copies one environment's EOS identifiers from an EosConfig asset into protected fields.
 * ApplyEnvironmentSettings chooses devConfig or liveConfig by deploymentSelected, copies all five
 * values and logs which one it applied.
 */
using UnityEngine;

public class EOSManager : MonoBehaviour
{
    [Header("EOS Credentials")]
    protected string productId;
    [SerializeField, ReadOnly] protected string sandboxId;
    [SerializeField, ReadOnly] protected string deploymentId;

    public enum DeploymentSelected
    {
        Dev,
        Live,
    }

    /// <summary>
    /// Read-only in the inspector; it decides which config ApplyEnvironmentSettings copies.
    /// </summary>
    [ReadOnly] public DeploymentSelected deploymentSelected;

    /// <summary>
    /// Not serialized, so these fields only hold values after ApplyEnvironmentSettings has run.
    /// </summary>
    protected string clientId;
    protected string clientSecret;

    public EosConfig devConfig;
    public EosConfig liveConfig;

    /// <summary>
    /// If the selected config is null, this returns before copying or logging, so the fields keep
    /// their previous values.
    /// </summary>
    public void ApplyEnvironmentSettings()
    {
        switch (deploymentSelected)
        {
            case DeploymentSelected.Dev:
                if (devConfig == null)
                {
                    return;
                }
                sandboxId = devConfig.sandboxId;
                deploymentId = devConfig.deploymentId;
                productId = devConfig.productId;
                clientId = devConfig.clientId;
                clientSecret = devConfig.clientSecret;
                break;
            case DeploymentSelected.Live:
                if (liveConfig == null)
                {
                    return;
                }
                sandboxId = liveConfig.sandboxId;
                deploymentId = liveConfig.deploymentId;
                productId = liveConfig.productId;
                clientId = liveConfig.clientId;
                clientSecret = liveConfig.clientSecret;
                break;
        }
        Debug.Log($"Applied EOS config for: {deploymentSelected}");
    }
}

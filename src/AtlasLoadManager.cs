/*
 * Answers Unity's late-binding sprite atlas requests with an atlas loaded from an AssetBundle in
 * StreamingAssets. The handler is subscribed only while the component is enabled. A request with
 * no atlas cached starts a coroutine. That coroutine loads the bundle file named by bundleName,
 * reads the asset of the same name from it as a SpriteAtlas, caches it and passes it to the
 * waiting callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.U2D;

public class AtlasLoadManager : MonoBehaviour
{
    public AssetBundle bundle;
    public SpriteAtlas spriteAtlas;
    public string bundleName = "";

    void OnEnable()
    {
        SpriteAtlasManager.atlasRequested += RequestAtlas;
    }

    void OnDisable()
    {
        SpriteAtlasManager.atlasRequested -= RequestAtlas;
    }

    void RequestAtlas(string tag, Action<SpriteAtlas> callback)
    {
        // Unless it is set in the Inspector, spriteAtlas is assigned once the first bundle load
        // completes; requests before that start a bundle load.
        if (spriteAtlas == null)
        {
            StartCoroutine(LoadFromStreammingAsset(callback));
            return;
        }
        callback(spriteAtlas);
    }

    IEnumerator LoadFromStreammingAsset(System.Action<SpriteAtlas> callback)
    {
        print(Application.streamingAssetsPath + "/" + bundleName);

        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/"+ bundleName);
        yield return bundleLoadRequest;

        bundle = bundleLoadRequest.assetBundle;

        if (bundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            yield break;
        }

        // The asset inside the bundle must carry the bundle's name; an asset of another type makes
        // this cast throw.
        SpriteAtlas atlas = (SpriteAtlas)bundle.LoadAsset(bundleName);
        spriteAtlas = atlas;

        callback(atlas);
    }
}

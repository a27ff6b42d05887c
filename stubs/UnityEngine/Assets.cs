// Stand-in for the Unity engine's AsyncOperation, AssetBundle and the legacy Font: no bundle files can be read here, so a bundle load ends with no bundle (as Unity's does for a missing file); fonts give monospace metrics.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction { }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest();

        public Object LoadAsset(string name) => null;
    }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    public class Font : Object
    {
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

        // Every character advances half the font size.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = size / 2 };
            return true;
        }
    }
}

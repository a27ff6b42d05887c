/*
 * Builds water reflections and a screen-sized water mask for shaders. Awake first makes
 * CPU-readable copies of the water sprite textures, then samples the water tilemaps through those
 * copies to rasterize a camera-centered black/white mask, published as the global "_WaterMaskTex".
 * That order matters: CreateWaterMask only finds water through readableSpriteTextures, so with no
 * copies the mask comes out all black. Once Manager reports started, FixedUpdate periodically
 * scans active SpriteRenderers, spawns a flipped, half-transparent duplicate for each new one, and
 * rebuilds the mask around the camera's current position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpriteOverseer : MonoBehaviour
{
    /// <summary>
    /// Ensures each renderer gets a duplicate at most once, because HashSet.Add returns false for a
    /// renderer already present.
    /// </summary>
    private HashSet<SpriteRenderer> seen = new HashSet<SpriteRenderer>();
    [SerializeField]
    private List<ReflectionHolder> allReflections = new List<ReflectionHolder>();

    [System.Serializable]
    public class ReflectionHolder
    {
        public float currentReflectionAlpha;
        public SpriteRenderer spriteRenderer;
        public Transform transform;
        public GameObject gameObject;
    }
    public Color reflectionColor = Color.white;
    
    [Layer]
    public int avoidLayer;

    public static SpriteOverseer instance;

    /// <summary>
    /// Falls back to a scene search if nothing has assigned instance yet, and returns -1 when no
    /// SpriteOverseer exists.
    /// </summary>
    public static int AvoidLayer
    {
        get 
        {
            if (instance == null)
                instance = FindFirstObjectByType<SpriteOverseer>();
            
            return instance != null ? instance.avoidLayer : -1;
        }
    }
    void Awake()
    {
        instance = this;
        DuplicateAllSprites();
        CreateWaterMask();
    }
    int frameSkip;
    void FixedUpdate()
    {
        if (!Manager.instance.Started)
            return;
        // At Unity's default fixed step of 0.02 s, 50 steps make this scan run about once a
        // second.
        frameSkip++;
        if (frameSkip < 50)
            return;
        
        frameSkip = 0;
        // Inactive renderers are excluded here; they are picked up on a later scan once they
        // become active.
        SpriteRenderer[] all = FindObjectsByType<SpriteRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (SpriteRenderer spriteRenderer in all)
        {
            // Duplicates are placed on avoidLayer, so this check also stops them from being
            // duplicated again.
            if (spriteRenderer.gameObject.layer != avoidLayer)
            {
                if (seen.Add(spriteRenderer))
                {
                    GameObject gameObject = new GameObject();
                    SpriteRenderer mirroredSprite = gameObject.AddComponent<SpriteRenderer>();
                    Transform transform = gameObject.transform;
                    transform.SetParent(this.transform);
                    gameObject.layer = avoidLayer;
                    mirroredSprite.sortingLayerID = Manager.sortingLayerIdGround;
                    mirroredSprite.sortingOrder = 0;
                    mirroredSprite.flipX = spriteRenderer.flipX;
                    mirroredSprite.flipY = spriteRenderer.flipY;
                    mirroredSprite.sprite = spriteRenderer.sprite;
                    // The tint multiplies channel by channel, then alpha is forced to 0.5; for
                    // example, source (1, 0.5, 0.5, 1) with a white tint becomes (1, 0.5, 0.5,
                    // 0.5).
                    Color c = spriteRenderer.color * reflectionColor;
                    c.a = 0.5f;
                    mirroredSprite.color = c;
                    Transform goToMirror = spriteRenderer.transform;
                    transform.rotation = goToMirror.rotation;
                    Vector3 localScale = goToMirror.localScale;
                    // Negating the y scale mirrors the sprite vertically about its pivot; the
                    // Vector2 is widened to a Vector3 with z = 0.
                    transform.localScale = new Vector2(localScale.x, localScale.y * -1f);
                    transform.position = goToMirror.position;
                    ReflectionHolder reflectionHolder = new ReflectionHolder();
                    reflectionHolder.spriteRenderer = mirroredSprite;
                    reflectionHolder.transform = transform;
                    reflectionHolder.gameObject = spriteRenderer.gameObject;
                    allReflections.Add(null);
                }
            }
        }
        // The mask is rebuilt on each scan, so maskOrigin follows the camera.
        CreateWaterMask();
    }
    [Header("Mask Settings")] 
    public int pixelsPerUnit = 16;
    public int textureWidth = 256;
    public int textureHeight = 144;

    [Space(40)]
    [Header("Tilemaps")]
    public Tilemap[] waterTilemaps;


    [Header("Sprites used in RuleTile variants (all edge/corner/center sprites)")]
    public List<Sprite> waterSprites;

    private Texture2D waterMaskTexture;
    private Vector2 maskOrigin;
    
    [SerializeField][HideInInspector]private Texture2D debugWaterMaskPreview;
    private Dictionary<Sprite, Texture2D> readableSpriteTextures = new();
    /// <summary>
    /// Blitting into a temporary RenderTexture and reading it back with ReadPixels yields a texture
    /// that GetPixel can read. Null sprites, or sprites without a texture, are skipped. Sprites
    /// that share an atlas each get their own full copy of it.
    /// </summary>
    void DuplicateAllSprites()
    {
        foreach (Sprite s in waterSprites)
        {
            if (s == null || s.texture == null) continue;

            Texture2D original = s.texture;

            RenderTexture rt = RenderTexture.GetTemporary(
                original.width, original.height, 0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Linear
            );

            Graphics.Blit(original, rt);
            RenderTexture.active = rt;

            Texture2D copy = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false);
            copy.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            copy.Apply();

            // Clears the active target before releasing the temporary texture, so the released
            // texture is not left active.
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);

            readableSpriteTextures[s] = copy;
        }
    }
    void CreateWaterMask()
    {
        // Destroys the previous mask so that repeated rebuilds do not pile up textures.
        if (waterMaskTexture != null)
            Destroy(waterMaskTexture);
        waterMaskTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBAHalf, false);
        waterMaskTexture.filterMode = FilterMode.Point;
        Shader.SetGlobalTexture("_WaterMaskTex", waterMaskTexture);

        Camera mainCam = Manager.mainCamera;
        // With the defaults, the mask spans 256/16 = 16 by 144/16 = 9 world units. The origin is
        // the camera position minus (8, 4.5), and the camera's z is dropped by the Vector2 cast.
        float worldWidth = (float)textureWidth / pixelsPerUnit;
        float worldHeight = (float)textureHeight / pixelsPerUnit;
        maskOrigin = (Vector2)(mainCam.transform.position - new Vector3(worldWidth, worldHeight) * 0.5f);

        for (int y = 0; y < textureHeight; y++)
        {
            for (int x = 0; x < textureWidth; x++)
            {
                Vector2 worldPos = maskOrigin + new Vector2(x, y) / pixelsPerUnit;
                // Snaps the position to the 1/16-unit pixel grid; for example, x = 3.03 gives
                // 48.48, which rounds to 48, so x becomes 3.0.
                worldPos.x = Mathf.Round(worldPos.x * pixelsPerUnit) / pixelsPerUnit;
                worldPos.y = Mathf.Round(worldPos.y * pixelsPerUnit) / pixelsPerUnit; 
                bool visibleWater = IsVisibleWaterAt(worldPos);
                waterMaskTexture.SetPixel(x, y, visibleWater ? Color.white : Color.black);
            }
        }

        waterMaskTexture.Apply();
        debugWaterMaskPreview = waterMaskTexture;
        
    }

    /// <summary>
    /// Checks the tilemaps in array order and returns true at the first one whose sprite pixel at
    /// this point has alpha above 0.5. Tiles whose sprite is not in waterSprites count as dry.
    /// </summary>
    private bool IsVisibleWaterAt(Vector2 worldPos)
    {
        foreach (var tilemap in waterTilemaps)
        {
            Vector3Int cellPos = tilemap.WorldToCell(worldPos);
            TileBase tile = tilemap.GetTile(cellPos);
            if (tile == null) continue;

            Sprite sprite = tilemap.GetSprite(cellPos);
            if (sprite == null || !readableSpriteTextures.TryGetValue(sprite, out Texture2D tex)) continue;

            Vector2 cellWorldPos = tilemap.CellToWorld(cellPos);
            Vector2 localPos = worldPos - cellWorldPos;
            // Adds the pivot, converted to world units, to the offset from the cell origin, giving
            // a position measured from the sprite rect's corner.
            Vector2 spriteLocalPos = localPos + (sprite.pivot / sprite.pixelsPerUnit);

// normalized UV within sprite rect
            Vector2 uv = spriteLocalPos / (sprite.rect.size / sprite.pixelsPerUnit);
            // For example, a 16×16 px sprite at 16 ppu spans 1 unit, so an offset of 0.25 gives uv
            // 0.25. Points outside the rect fall through to the next tilemap.
            if (uv.x < 0 || uv.x > 1 || uv.y < 0 || uv.y > 1) continue;
            
            // Converts uv to atlas pixel coordinates; for example, rect x = 32, width 16 and uv
            // 0.25 give 36. The clamps keep uv = 1 inside the texture.
            int spriteTexX = Mathf.FloorToInt(sprite.rect.x + uv.x * sprite.rect.width);
            int spriteTexY = Mathf.FloorToInt(sprite.rect.y + uv.y * sprite.rect.height);
            spriteTexX = Mathf.Clamp(spriteTexX, 0, tex.width - 1);
            spriteTexY = Mathf.Clamp(spriteTexY, 0, tex.height - 1);

            Color col = tex.GetPixel(spriteTexX, spriteTexY);
            if (col.a > 0.5f)
            {
                return true;
            }
        }

        return false;
    }
}

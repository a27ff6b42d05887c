/*
 * Reuses item objects through Unity's ObjectPool instead of instantiating and destroying them each
 * time. Awake stores the static instance and builds the pool. GetItemForUse hands out an activated
 * item with reset scale and rotation. ReturnItem or the static ReleaseItem deactivates it and
 * parents it back under itemHolder. Each created object keeps a reference to its own ItemTracked
 * record, so code holding only the ItemRef can still release it.
 */
using UnityEngine;
using UnityEngine.Pool;

public class ItemTracker : MonoBehaviour
{
    public Transform itemHolder;
    [SerializeField] private ItemRef emptyItemRef;
    
    // Use Unity's built-in pool
    private ObjectPool<ItemTracked> _pool;

    [System.Serializable]
    public class ItemTracked
    {
        public GameObject ob;
        public Transform transRef;
        public SpriteRenderer renderer;
        public ItemRef itemRef;
    }

    private static ItemTracker instance;
    public static ItemTracker Instance
    {
        get
        {
            // When instance is null, for example before Awake has run, the scene is searched and
            // the result cached.
            if (instance == null)
                return instance = FindAnyObjectByType<ItemTracker>();
            
            return instance;
        }
    }
    
    private void Awake()
    {
        instance = this;
        
        // With collectionCheck off, the pool does not detect an item released twice. Once 30000
        // items sit idle, further releases go to OnDestroyItem.
        _pool = new ObjectPool<ItemTracked>(
            createFunc: CreateItem,
            actionOnGet: OnGetFromPool,
            actionOnRelease: OnReleaseToPool,
            actionOnDestroy: OnDestroyItem,
            collectionCheck: false,
            defaultCapacity: 100,
            maxSize: 30000
        );
    }
    
    private ItemTracked CreateItem()
    {
        ItemRef newRef = Instantiate(emptyItemRef);
        // The emptyItemRef prefab must have transRef filled, since it is parented here at once.
        newRef.transRef.SetParent(itemHolder);
        
        ItemTracked item = new ItemTracked
        {
            ob = newRef.obRef,
            transRef = newRef.transRef,
            itemRef = newRef,
            renderer = newRef.renderRef
        };
        
        newRef.trackedItemForRelease = item;
        return item;
    }
    
    private void OnGetFromPool(ItemTracked item)
    {
        item.ob.SetActive(true);
        // Only scale and world rotation are reset; setting the position is left to the caller.
        item.transRef.localScale = Vector3.one;
        item.transRef.rotation = Quaternion.identity;  
    }
    
    private void OnReleaseToPool(ItemTracked item)
    {
        item.ob.SetActive(false);
        // Items moved under other parents while in use are gathered back under itemHolder.
        item.transRef.SetParent(itemHolder);
    }
    
    private void OnDestroyItem(ItemTracked item)
    {
        if (item.ob != null)
            Destroy(item.ob);
    }
    
    public ItemTracked GetItemForUse()
    {
        return _pool.Get();
    }
    
    public void ReturnItem(ItemTracked item)
    {
        _pool.Release(item);
    }
    
    public static void ReleaseItem(ItemTracked item)
    {
        Instance._pool.Release(item);
    }
}

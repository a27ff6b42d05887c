using UnityEngine;

public class DoorFunctionality : MonoBehaviour
{
    [SerializeField] private bool open;
    [SerializeField] private SpriteRenderer spriteRend;
    [SerializeField] private Sprite[] doorSprites;

    /// <summary>
    /// open is set during trigger contact and cleared each physics step, so the door shows closed
    /// one step after the guy leaves.
    /// </summary>
    private void FixedUpdate()
    {
        if (open)
        {
            // Index 1 is the open sprite and index 0 the closed one; two sprites are required.
            if (spriteRend.sprite != doorSprites[1])
                spriteRend.sprite = doorSprites[1];

            open = false;
        }
        else
        {
            if (spriteRend.sprite != doorSprites[0])
                spriteRend.sprite = doorSprites[0];
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {

        // Animation not needed for opening doors as the door sprites will swap according to whether the guy is in its collider or not. 
        //If you want a fancier animation, change those sprites for an aniamtion and attach this same script to a door animator.

        if (spriteRend == null || doorSprites == null || doorSprites.Length == 0)
            return;

        if (collision.CompareTag("Guy"))
        {
            open = true;
        }
    }
}

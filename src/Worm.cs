/*
 * Animates a pixel-art worm that crawls sideways on a 1/16-unit grid. Start picks a random
 * direction and a speed within 30% of the base, then snaps the position to the grid. FixedUpdate
 * waits for a Manager, steps through the sprite frames, and moves the worm one snapped step each
 * time the frame cycle wraps.
 */
using UnityEngine;

public class Worm : MonoBehaviour
{
    [ReadOnly] [SerializeField] float moveSpeed;
    [SerializeField] SpriteRenderer wormRender;

    public Sprite[] wormSprites;

    [SerializeField] int animFps = 12;
    [SerializeField] float baseMoveSpeed = 1f;
    [SerializeField] bool flip;
    int moveDirection = -1;

    bool wormNull;
    float timer, delta, animationRate;
    int spriteIndex, spriteMax;

    public const float snapPixelVal = 0.0625f; // 1 / 16 // snaps to 16 pixels for a grid of 16;

    Manager manager;

    private float moveAdjust = 1f;

    private void Start(){
        wormNull = wormSprites == null;

        moveDirection = UnityEngine.Random.value >= 0.5f ? 1 : -1;

        bool dir = moveDirection > 0;
        wormRender.flipX = flip ? !dir : dir;

        //Make Sure we have slightly varrying speeds in a range of 70%-130%
        float moveRange = baseMoveSpeed * 0.30f;
        // Speed is at least 0.15; with a base of 1 it falls between 0.7 and 1.3.
        moveSpeed = Mathf.Max(0.15f, baseMoveSpeed + UnityEngine.Random.Range(-moveRange, moveRange));

        // The frame interval is animationRate * moveAdjust, so faster worms animate faster. At 12
        // fps and speed 1.3 from a base of 1, a frame lasts 0.0833 * 0.769 ≈ 0.064 s.
        moveAdjust = baseMoveSpeed / moveSpeed;

        delta = Time.fixedDeltaTime;
        animationRate = 1f / animFps;
        spriteMax = wormSprites.Length - 1;

        Vector3 startPos = transform.position;
        float startX = Mathf.Round(startPos.x / snapPixelVal) * snapPixelVal;
        float startY = Mathf.Round(startPos.y / snapPixelVal) * snapPixelVal;
        float startZ = Mathf.Round(startPos.z / snapPixelVal) * snapPixelVal;

        transform.position = new Vector3(startX, startY, startZ);

    }

    void FixedUpdate()
    {

        if (manager == null){
			manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return;
		}
        
        if(wormNull){
            return;
        }

        timer += delta;

        //Animate the Sprite at frame-rate fps
        if(timer >= animationRate * moveAdjust){
            
            // Subtracting the interval instead of zeroing the timer keeps leftover time, so the
            // average frame rate holds.
            timer -= animationRate * moveAdjust;

            spriteIndex += 1;
            if(spriteIndex > spriteMax){
                spriteIndex = 0;

                // Example: speed 1 and a 0.02 s step give 0.02, which rounds to zero steps and is
                // raised to one step of 0.0625.
                float movement = SnapToGrid(moveSpeed * moveDirection * delta, snapPixelVal);

                transform.position += new Vector3(movement,0,0);
                
            }

            wormRender.sprite = wormSprites[spriteIndex];

        }
        
    }

    public static float SnapToGrid(float value, float snapVal) {
		
		float snapped = Mathf.Round(value / snapVal) * snapVal;

    	// If the snapped value is too small, move it to the next pixel based on direction
    	if (Mathf.Approximately(snapped, 0f)) {
        	// Mathf.Sign returns 1 for zero, so a zero value snaps one step in the positive
        	// direction.
        	float direction = Mathf.Sign(value) == 0 ? 1 : Mathf.Sign(value);
        	snapped = direction * snapVal;
    	}
    	return snapped;
	}

}

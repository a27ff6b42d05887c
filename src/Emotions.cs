using System;

[Serializable]
    public enum Emotions // spritesheet row (but in reverse lol)
    {
        /// <summary>
        /// Null is -1 so that Neutral stays 0; explicit values survive reordering.
        /// </summary>
        Null = -1,
        Neutral = 0,  // 0
        Happy = 1,    // 1
        Disgust = 2,  // 2
        Sad = 3,      // 3
        Mad = 4,      // 4
        Anger = 5,    // 5
        Rage = 6,     // 6
    }

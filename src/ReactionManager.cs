/*
 * At Start, copies the inspector-filled reaction list into a dictionary keyed by emotion, holding
 * each emotion's sprite and animation number, and publishes itself through a static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReactionManager : MonoBehaviour
{
    public static ReactionManager instance;
    [SerializeField] private List<EmotionalReaction> reactionsList = new();
    public Dictionary<Emotions, EmotionData> emotionHolder = new();

    [System.Serializable]
    private class EmotionalReaction {
        public int emotionAnimNumber;
        public Sprite linkedSprite;
        public Emotions linkedEmotion;
    }
    [System.Serializable]
    public class EmotionData {
        public Sprite spriteRef;
        public int emotionAnimNumber;
    }
    void Start()
    {
        // Assigned in Start, so code reading instance before this runs finds it unset.
        instance = this;
        int reactLength = reactionsList.Count;
        if (reactLength <= 0) return;
        for (int i = 0; i < reactLength; i++)
        {
            EmotionalReaction linkedReaction = reactionsList[i];
            EmotionData newData = new(){
                spriteRef = linkedReaction.linkedSprite,
                emotionAnimNumber = linkedReaction.emotionAnimNumber
            };
            // Dictionary.Add throws on a repeated emotion, which stops the loop and leaves later
            // entries uncopied.
            emotionHolder.Add(linkedReaction.linkedEmotion, newData);
        }
    }

}

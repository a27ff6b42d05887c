/*
 * A creatable asset pairing a tag's icon, ID string and color.
 */
using UnityEngine;

[CreateAssetMenu]
public class TagData : ScriptableObject
{
    public Sprite tagIcon;
    public string tagID = "searchtag.";
    public Color tagColor = Color.white;
}

/// <summary>
/// Serializable ratings numbered in order, from F as 0 up to S as 5.
/// </summary>
[System.Serializable]
public enum FishRating
{
    F,
    D,
    C,
    B,
    A,
    S,
}

using UnityEngine;

/// <summary>
/// Shared WaitForSeconds instances, so coroutines that wait the same time each loop do not
/// allocate a new one per yield. The field name gives the delay: _waitForSeconds0_02 = 0.02 s.
/// </summary>
public static class YieldCache
{
    public static readonly WaitForSeconds _waitForSeconds0_005 = new WaitForSeconds(0.005f);
    public static readonly WaitForSeconds _waitForSeconds0_02 = new WaitForSeconds(0.02f);
    public static readonly WaitForSeconds _waitForSeconds0_04 = new WaitForSeconds(0.04f);
    public static readonly WaitForSeconds _waitForSeconds0_2 = new WaitForSeconds(0.2f);
    public static readonly WaitForSeconds _waitForSeconds0_25 = new WaitForSeconds(0.25f);
    public static readonly WaitForSeconds _waitForSeconds1 = new WaitForSeconds(1f);
    public static readonly WaitForSeconds _waitForSeconds2 = new WaitForSeconds(2f);
}

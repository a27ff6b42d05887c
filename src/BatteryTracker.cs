/*
 * MonoBehaviour storing battery charge status, last level, change time, charging flag and minimum
 * level.
 */
using UnityEngine;

public class BatteryTracker : MonoBehaviour
{

    BatteryStatus batteryChargeStatus;

    float lastBatterylevel;

    float timeOfLastBatteryChange;

    bool batteryCharging = true;

    float minBatteryLevel = 0.2f;
}

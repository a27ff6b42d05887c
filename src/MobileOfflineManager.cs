/*
 * Holds an offline-reward confirmation flag, a wait timer and a save time. Loading and regaining
 * app focus both run the offline check, which stops early while confirmation is pending.
 * ClaimRewards clears the flag.
 */
using UnityEngine;


using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Unity.VisualScripting;
using DG.Tweening;
using Luminosity.IO;

public class MobileOfflineManager : MonoBehaviour {
    public bool waitingForConfirm = false;
    public float timeWaiting = 0f;


    public DateTime lastSaveTime;


    public void StartFromLoad() {
        CheckOfflineTimeStuff();
    }

    void OnApplicationFocus(bool focus) {
        if (focus) {
            CheckOfflineTimeStuff();
        }
    }

    void CheckOfflineTimeStuff() {
        if (waitingForConfirm) {

            return;
        }

    }

    public void ClaimRewards() {
        if (waitingForConfirm == false)
            return;

        waitingForConfirm = false;
    }
}

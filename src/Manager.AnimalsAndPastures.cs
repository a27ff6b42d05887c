/*
 * Runs the animal, pasture and ambient side of the game manager. A purchase or load resolves a
 * delivery holder, asks it for a free delivery building, then spawns a delivery man outside the
 * view heading to a spot near a random market, carrying an egg when the animal hatches. Naming
 * popups come one at a time, with extra requests queued; confirming a name builds a scrollable
 * menu slot wired to that animal. Pastures are axis-aligned cell rectangles that animals join or
 * leave as their position moves. Per-frame helpers spawn butterflies, fade the canvas, move menus
 * and toggle build mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static SortingHandler;
using static UnityEngine.Rendering.VirtualTexturing.Debugging;
using static UnityEngine.UI.GridLayoutGroup;
using Image = UnityEngine.UI.Image;
using Image2 = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

public partial class Manager : MonoBehaviour
{
    #region RadiusNRayBased

    /// <summary>
    /// Intersects a ray from basePos at the given angle with the box, using the slab method,
    /// keeping only forward distances (t ≥ 0). That range is narrowed to [rMin, rMax] and the
    /// preferred radius is clamped into it. Example: base (0,0), angle 0, x in -5..3, y in -1..1,
    /// radii 1..4, preferred 5 gives x slab -5..3, so t range 0..3, window 1..3, and t = 3,
    /// returning true.
    /// </summary>
    static bool TryRadiusOnRay(Vector2 basePos, float angle,
                            float minX, float maxX, float minY, float maxY,
                            float rMin, float rMax, float preferredRadius, out float t)
    {
        Vector2 u = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        float tMin = 0f;
        float tMax = Mathf.Infinity;

        // For a direction nearly parallel to the vertical sides, dividing by u.x would blow up, so
        // the ray stays within the x range only if its start already lies inside it.
        if (Mathf.Abs(u.x) < 1e-6f) {
            if (basePos.x < minX || basePos.x > maxX) {
                t = 0f;
                return false;
            }
        } else {
            float tx1 = (minX - basePos.x) / u.x;
            float tx2 = (maxX - basePos.x) / u.x;
            // With a negative direction component the max edge is reached first, so the two
            // distances are swapped to keep entry before exit.
            if (tx1 > tx2) {
                (tx1, tx2) = (tx2, tx1);
            }
            tMin = Mathf.Max(tMin, tx1);
            tMax = Mathf.Min(tMax, tx2);
        }

        if (Mathf.Abs(u.y) < 1e-6f) {
            if (basePos.y < minY || basePos.y > maxY) {
                t = 0f;
                return false;
            }
        } else {
            float ty1 = (minY - basePos.y) / u.y;
            float ty2 = (maxY - basePos.y) / u.y;
            if (ty1 > ty2) {
                (ty1, ty2) = (ty2, ty1);
            }
            tMin = Mathf.Max(tMin, ty1);
            tMax = Mathf.Min(tMax, ty2);
        }

        // The x and y slabs do not overlap along the ray, so the ray misses the box.
        if (tMax < tMin) {
            t = 0f;
            return false;
        }

        // The radius limits can fall fully outside the in-box stretch, in which case no distance
        // works.
        float a = Mathf.Max(tMin, rMin);
        float b = Mathf.Min(tMax, rMax);
        if (b < a) {
            t = 0f;
            return false;
        }

        t = Mathf.Clamp(preferredRadius, a, b);
        return true;
    }
    #endregion

    /// <summary>
    /// Charges gold only after a delivery is actually spawned. With too little gold a popup is
    /// shown, and with no free delivery building it returns with nothing spent.
    /// </summary>
    public void PurchaseAnimal(AnimalPurchaseData data)
    {
        if (GoldCurrency >= data.basePurchasePrice) {
            // The save manager is resolved lazily, first from its singleton and then by a scene
            // search.
            if (saveManager == null) { saveManager = (SaveManager.instance != null)? SaveManager.instance : FindAnyObjectByType<SaveManager>(); }
            // Fallback chain for the delivery holder: its singleton, then the save manager's
            // reference, then a scene search that includes inactive objects.
            DeliveryHolder deliveryRef = (DeliveryHolder.instance == null) ? ( (saveManager.deliveryRef != null) ? saveManager.deliveryRef : FindAnyObjectByType<DeliveryHolder>(FindObjectsInactive.Include) ) : DeliveryHolder.instance;
            DeliverUI buildingRef = deliveryRef.DeliveryAvailable();
            
            if (buildingRef == null) {return;}
            
            // Needs at least one market. The integer Random.Range excludes its upper bound, so any
            // index from 0 to Count-1 can come up.
            Transform spawnOn = markets[Random.Range(0,markets.Count)].transform;
            Vector3 spawnGroundPos = spawnOn.position;
            
            Vector2 dropTarget = Vector2.zero;
            // The ring search around the market is bounded by the camera clamp values, with the
            // upper Y limit raised by 6. When it fails, the drop target falls back to a random x
            // in -1..1 at y -0.5.
            bool ringSuccess = TryGetRandomPositionInRing(spawnGroundPos, 1.35f, 0.5f, cameraClampY.y + 6, cameraClampY.x, cameraClampX.x, cameraClampX.y, out dropTarget);
            if (!ringSuccess) { dropTarget = new Vector2(Random.Range(-1f, 1f), -0.5f); }

            // The start point is chosen outside the same extended region, so the delivery man
            // walks in from off view. The chosen side is discarded.
            Vector2 spawnPos = GetRandomPointOutsideStaple(cameraClampY.y + 6f, cameraClampY.x, cameraClampX.x, cameraClampX.y, out OutsideSide _);

            Vector3 targ = dropTarget;
            
            DeliveryMan deliveryMan = Instantiate(prefabDeliveryMan, spawnPos, Quaternion.identity).GetComponent<DeliveryMan>(); 
            deliveryMan.marketTargetted = spawnOn;
            deliveryMan.addTargetPos = dropTarget;
            
            // Setup returns the parent transform and local position where a carried item goes. 300
            // is the value LoadAnimal lets callers override.
            DeliveryMan.PassbackSpawnNParent pBack = deliveryMan.SetupDeliveryMan(300f, targ, data.hatchable, data, buildingRef);
            if (data.hatchable) {
                // The egg is parented to the returned object so it travels with the delivery.
                // Hatching starts with the data's hatch time and animal prefab, and is skipped if
                // the prefab lacks a HatchingScript.
                GameObject hatchEgg = Instantiate(data.prefabToSpawn, pBack.parentOb);
                hatchEgg.transform.localPosition = pBack.localPlacePos;
                hatchEgg.GetComponent<HatchingScript>()?.SetStart(data.hatchTimeInSeconds, data.prefabAnimal);
            }

            GoldCurrency -= data.basePurchasePrice;
        } else { Popup_NotEnoughMoney(); }
    }

    /// <summary>
    /// Follows the same spawn path as PurchaseAnimal but neither checks nor deducts gold, and
    /// forwards the caller's time value to the delivery man.
    /// </summary>
    public void LoadAnimal(AnimalPurchaseData data, float passInExternalTime = 300f, bool loadInDeliveries = false) {
        
        // Unlike the purchase path, this reads SaveManager.instance directly, so it needs that
        // singleton whenever no delivery holder singleton exists.
        DeliveryHolder deliveryRef = (DeliveryHolder.instance == null) ? ( (SaveManager.instance.deliveryRef != null) ? SaveManager.instance.deliveryRef : FindAnyObjectByType<DeliveryHolder>(FindObjectsInactive.Include) ) : DeliveryHolder.instance;
        DeliverUI buildingRef = deliveryRef.DeliveryAvailable();
        if (buildingRef == null) {return;}

        Transform spawnOn = markets[Random.Range(0,markets.Count)].transform;
        Vector3 spawnGroundPos = spawnOn.position;
        
        Vector2 dropTarget = Vector2.zero;

        bool ringSuccess = TryGetRandomPositionInRing(spawnGroundPos, 1.35f, 0.5f, cameraClampY.y + 6, cameraClampY.x, cameraClampX.x, cameraClampX.y, out dropTarget);
        if (!ringSuccess) { dropTarget = new Vector2(Random.Range(-1f, 1f), -0.5f); }

        Vector2 spawnPos = GetRandomPointOutsideStaple(cameraClampY.y + 6f, cameraClampY.x, cameraClampX.x, cameraClampX.y, out OutsideSide _);

        Vector3 targ = dropTarget;
        
        DeliveryMan deliveryMan = Instantiate(prefabDeliveryMan, spawnPos, Quaternion.identity).GetComponent<DeliveryMan>(); 
        deliveryMan.marketTargetted = spawnOn;
        deliveryMan.addTargetPos = dropTarget;
        
        DeliveryMan.PassbackSpawnNParent pBack = deliveryMan.SetupDeliveryMan(passInExternalTime, targ, data.hatchable, data, buildingRef);
        if (data.hatchable) {
            GameObject hatchEgg = Instantiate(data.prefabToSpawn, pBack.parentOb);
            hatchEgg.transform.localPosition = pBack.localPlacePos;
            hatchEgg.GetComponent<HatchingScript>()?.SetStart(data.hatchTimeInSeconds, data.prefabAnimal);
        }
    }

    /// <summary>
    /// The flags mark that a name is needed and that input is blocked. If the popup is already
    /// open, the animal is queued and handled later by internalNameConfirm.
    /// </summary>
    public void RequestAnimalNamePopup(Animal data) {
        animalDeselected = false;
        animalNeeded = true;
        animalInputDisable = true;
        if (animalNameMenuMain.gameObject.activeSelf) { 
            //add to queue
            animalNameQueue.Add(data);
            return; }

        currentAnimal = data;
        currentAnimalData = data.data;

        Debug.LogWarning("Animal Request Recieved");
        // The popup is closed before being refilled for the new animal.
        Animal_CloseNamePopup();

        FocusInputField(animalNameMenuField);
        // The prompt label is taken as the first child of the input field's parent.
        Transform searchPartner = animalNameMenuField.transform.parent.GetChild(0);
        LanguageHandler handler = LanguageHandler.Instance;
        // The translation key comes from the data asset name. For example, "a_Cow" becomes "cow",
        // giving "animal.cow". The prompt is the name-set text, a line break, then smaller "baby"
        // plus the species name.
        string animalNameForKey = data.data.name.Replace("a_","").ToLower();

        searchPartner.GetComponent<TMP_Text>().SetText(handler.GetTranslation("ui.animal.nameset") +"<br><size=50>"+handler.GetTranslation("ui.animal.baby")+" "+handler.GetTranslation("animal."+animalNameForKey));
    }
    /// <summary>
    /// Selecting the object in the EventSystem and then activating the field gives it keyboard
    /// focus, so typing goes straight into it.
    /// </summary>
    public static void FocusInputField(TMP_InputField tmproField) {
        EventSystem.current.SetSelectedGameObject(tmproField.gameObject, null);
        tmproField.ActivateInputField();
    }

    /// <summary>
    /// Only records selection state. The passed text is not read.
    /// </summary>
    public void SelectAnimalName(string name) {
        animalInputDisable = true;
        animalSelected = true;
    }

    /// <summary>
    /// Only records deselection. The passed text is not read.
    /// </summary>
    public void DeselectAnimalName(string name) {
            animalDeselected = true;
    }

    public void SubmitAnimalName(string name) {
        internalNameConfirm();
    }
    /// <summary>
    /// Creates the slot for the current animal before clearing the name, because AddAnimalSlot
    /// reads the animalName field when passed an empty name. The resetAnimalName flag makes the
    /// following ChangeAnimalName clear the input box without raising change events.
    /// </summary>
    void internalNameConfirm() {
        animalDeselected = false;
        animalSelected = false;
        animalInputDisable = false;
        AddAnimalSlot(currentAnimal, "");
        resetAnimalName = true;
        ChangeAnimalName("");
        // With no queued requests the popup closes. Otherwise it wobbles and the oldest queued
        // animal becomes current, in first-in, first-out order.
        if (animalNameQueue == null || (animalNameQueue != null && animalNameQueue.Count <= 0)) {
            Animal_CloseNamePopup();
            animalNeeded = false;
        } else {
            animalNameMenuMain.GetChild(0).GetComponent<UIEnhancements>().DoWobble();
            currentAnimal = animalNameQueue[0];
            animalNameQueue.RemoveAt(0);
            animalNeeded = true;
        }
        // Clearing the selection takes focus away from the input field.
        EventSystem.current.SetSelectedGameObject(null);
    }
    /// <summary>
    /// Stores typed text. Only when resetAnimalName is set does it also write the text back into
    /// the field, and it clears the flag so this happens once.
    /// </summary>
    public void ChangeAnimalName(string name) {
        animalName = name;
        if (resetAnimalName) {
            resetAnimalName = false;
            animalNameMenuField.SetTextWithoutNotify(name);
        }
    }

    /// <summary>
    /// Animals with a pasture never get a bug. They only set the request flag and return false.
    /// </summary>
    public bool RequestAnimalFood(bool hasPasture, out AnimalBug food) {
        food = null;
        if (hasPasture) {
            animalRequestingFood = true;
            return false;
        } else {
            // Gives out the first non-null bug with spare capacity and mirrors the new count into
            // its food data. Example: base value 3 with 2 assigned goes to 3, so later requests
            // skip this bug.
            if (spawnedBugs.Count > 0) {
                foreach (AnimalBug bugFood in spawnedBugs) {
                    if (bugFood != null) { 
                        if (bugFood.assignedAmount < bugFood.foodRef.baseFoodValue) {
                            food = bugFood;
                            bugFood.assignedAmount ++;
                            bugFood.foodRef.assignedAmount = bugFood.assignedAmount;
                            break;
                        }
                    }
                }
                
                if (food != null) { 
                    return true; } 
            }
            // Reached when no bug has capacity, so the request flag is set for later handling.
            animalRequestingFood = true;
            return false;
        }
    }

    /// <summary>
    /// Returns false for an animal that already has a slot, so each animal gets one slot at most.
    /// An empty passInName falls back to the name typed in the popup.
    /// </summary>
    public bool AddAnimalSlot(Animal animal, string passInName = "") {
        if (animal.animalSlotRef != null) { return false; }
        string animalName = string.IsNullOrEmpty(passInName) ? this.animalName : passInName;
        GameObject ani = Instantiate(prefabAnimalSlotObject, animalMenuScrollable);
        AnimalSlots slot = new() { slotRef = ani, animalRef = animal, isActive = true };
        animalSlots.Add(slot);
        animal.animalSlotRef = slot;
        RectTransform newRect = ani.GetComponent<RectTransform>();
        
        // The new slot's index is its position in the list. Layout and the visibility check use
        // the current scroll offset and the menu size.
        int animalIndex = animalSlots.Count-1;
        Vector3 offset = animalMenuScrollable.localPosition;
        Vector2 menuMainSizeDelta = animalMenuMain.rect.size;
        
        SortAnimalSlots(newRect, animalIndex);
        sortHandler.CheckAnimalSlotActive(slot, offset, menuMainSizeDelta);

        // These lookups depend on the slot prefab's child names. A missing child makes Find return
        // null, and the next call throws.
        TMP_Text speciesText = newRect.Find("SpeciesText").GetComponent<TMP_Text>();
        TMP_Text growthStageText = newRect.Find("GrowthStageText").GetComponent<TMP_Text>();

        Transform getImage = newRect.Find("Image");

        Image2 image = getImage.GetComponent<Image2>();
        Button imageButton = getImage.GetComponent<Button>();
        TMP_InputField nameField = newRect.Find("NameField").GetComponent<TMP_InputField>();
        // The shown number is the list count, so numbering starts at 1.
        newRect.Find("NumberText").GetComponent<TMP_Text>().SetText((animalSlots.Count).ToString());

        SpriteRenderer spriteRen = animal.GetComponent<SpriteRenderer>();
        image.sprite = spriteRen != null ? spriteRen.sprite : null;

        growthStageText.GetComponent<Translator>().storeBaseKey = "ui.animal.baby";

        TryAddShowKeyboardListenerForSteamDeck(nameField);

        slot.nameField = nameField;
        // Any edit in the slot's name field calls the animal's ChangeName.
        nameField.onValueChanged.AddListener(delegate(string _) {
            animal.ChangeName();
        });

        // Setting the text without notify keeps the initial name from triggering the listener
        // above.
        nameField.SetTextWithoutNotify(animalName);

        imageButton.onClick.AddListener(delegate() {
            FollowObject(animal.transform);
        });

        // The hover component is added at runtime. Its translator key names the species to follow,
        // using the same "a_"-stripped lowercase name.
        ButtonHover followHover = getImage.AddComponent<ButtonHover>();
        followHover.scaleTarget = 0.07f;
        
        string noAHeadName = animal.data.name.Replace("a_","");
        string followKey = "animal.follow."+noAHeadName.ToLower(); 
        followHover.GetComponent<Translator>().storeBaseKey = followKey;

        animal.playerSetName = animalName;

        LanguageHandler handler = LanguageHandler.Instance;
        string speciesKey = "animal."+noAHeadName.ToLower();
        string redundantSpecieKey = "animal.species";
        // The species text combines a generic species key with the species-specific key as a
        // second part.
        Translator speciesTranslator = speciesText.GetComponent<Translator>();
        speciesTranslator.storeBaseKey = redundantSpecieKey;
        speciesTranslator.partTwoKey = speciesKey;

        // The animal keeps references to its slot's sliders, so it can update them itself.
        animal.growthSlider = newRect.Find("GrowthBar").GetComponent<Slider>();
        animal.hungerSlider = newRect.Find("HungerBar").GetComponent<Slider>();

        animal.growthSlider.value = animal.Growth;

        animal.CheckGrowth();

        // The slot is activated only after all its fields and listeners are set.
        ani.SetActive(true);

        return true;
    }

    /// <summary>
    /// Each slot sits 210 units below the previous one from a fixed base. Index 2 gets y = -490.89
    /// - 420 = -910.89.
    /// </summary>
    void SortAnimalSlots(RectTransform rect, int index) {
        Vector3 offset = new(539.5f, -490.89f, 0);
        float yOffset = -210;
        float currentOffset = yOffset * index;
        if (rect != null) {
            rect.anchoredPosition = new Vector3(offset.x, offset.y + currentOffset, 0);
        }
        
        // currentOffset now measures the list down to the bottom of this slot.
        currentOffset += yOffset;

        //Scroll bar refresh extents
        if (animalMenuScrollbar != null) {
            if (animalMenuScrollbar.scrollbar == null) {
                animalMenuScrollbar.scrollbar = animalMenuScrollSet;
            }
            animalMenuScrollbar.minHeight = 0;
            // Up to four slots leave maxHeight at 490.89, and each further slot adds 210. Index 4
            // gives offset -1050, so -(-490.89 - 210) = 700.89.
            animalMenuScrollbar.maxHeight = -(offset.y + (currentOffset < yOffset*4f ? (currentOffset - yOffset*4f) : 0));
        } else {
            // When no scrollbar holder exists yet, one is created with the same extents.
            animalMenuScrollbar = new() { scrollbar = animalMenuScrollSet, minHeight = 0, maxHeight = -(offset.y + (currentOffset < yOffset*4f ? (currentOffset - yOffset*4f) : 0)) };
        }
    }

    /// <summary>
    /// Turns two dragged points into a cell rectangle. The local "bottomRight" holds (minX,minY),
    /// "topLeft" (maxX,minY), "bottomLeft" (minX,maxY) and "topRight" (maxX,maxY). They are stored
    /// on the pasture under names matching those positions.
    /// </summary>
    void CreatePasture(Vector3 startPos, Vector3 endPos) {
        Vector3 bottomRight = Vector3.zero;
        Vector3 bottomLeft = Vector3.zero;
        Vector3 topRight = Vector3.zero;
        Vector3 topLeft = Vector3.zero;
        
        float startX = startPos.x;
        float endX = endPos.x;
        float startY = startPos.y;
        float endY = endPos.y;

        if (startX <= endX) {
            bottomRight.x = bottomRight.x + startX;
            bottomLeft.x = bottomLeft.x + startX;
            topLeft.x = topLeft.x + endX;
            topRight.x = topRight.x + endX;
        } else {
            bottomRight.x = bottomRight.x + endX;
            bottomLeft.x = bottomLeft.x + endX;
            topLeft.x = topLeft.x + startX;
            topRight.x = topRight.x + startX; 
        }

        if (startY <= endY) {
            bottomRight.y = bottomRight.y + startY;
            topLeft.y = topLeft.y + startY;
            bottomLeft.y = bottomLeft.y + endY;
            topRight.y = topRight.y + endY;
        } else {
            bottomRight.y = bottomRight.y + endY;
            topLeft.y = topLeft.y + endY;
            bottomLeft.y = bottomLeft.y + startY;
            topRight.y = topRight.y + startY; 
        }

        Vector3[] verticies = new Vector3[] {bottomRight, bottomLeft, topRight, topLeft};
        
        // Casting to int truncates toward zero, which snaps the float corners to cell indices.
        Vector2Int bRight = new Vector2Int((int)bottomRight.x, (int)bottomRight.y);
        Vector2Int tLeft = new Vector2Int((int)topLeft.x, (int)topLeft.y);
        Vector2Int tRight = new Vector2Int((int)topRight.x, (int)topRight.y);
        Vector2Int bLeft = new Vector2Int((int)bottomLeft.x, (int)bottomLeft.y);

        // Counts (maxX-minX)*(maxY-minY) cells. Corners (0,0) and (3,2) give 6, and 6/4 = 1 is
        // raised to the minimum of 2 ideal animals.
        int area = 0;
        for (int bX = bRight.x; bX < tRight.x; bX++) {
            for (int bY = bRight.y; bY < tRight.y; bY++) {
                area += 1;
            }
        }
        
        int idealAnimalAmount = (area/4 < 2) ? 2 : area/4;
        
        bool notInOtherPasture = true;
        foreach (Pasture p in pastures) {
            // A new pasture is refused if a stored corner matches one of its corners, if any of
            // its corner cell centers (+0.5) falls inside an existing pasture, or if its cells
            // overlap an existing pasture's cells without such a corner (e.g. it encloses it).
            if (p.bottomLeft == bRight || p.bottomRight == tLeft || p.topRight == tRight || p.topLeft == bLeft) {
                notInOtherPasture = false;
                break;
            }
            // The last clause is an axis-aligned overlap test between the new corner range and the
            // stored one.
            if (p.pastureBounds.Contains((Vector3Int)bRight + new Vector3(0.5f,0.5f,0))
                    || p.pastureBounds.Contains((Vector3Int)tLeft + new Vector3(0.5f,0.5f,0))
                    || p.pastureBounds.Contains((Vector3Int)bLeft + new Vector3(0.5f,0.5f,0))
                    || p.pastureBounds.Contains((Vector3Int)tRight + new Vector3(0.5f,0.5f,0))
                    || (bRight.x <= p.topRight.x && tRight.x >= p.bottomLeft.x && bRight.y <= p.topRight.y && tRight.y >= p.bottomLeft.y)) {
                notInOtherPasture = false;
                break;
            }
        }
        if (!notInOtherPasture) { Popup_CantCreatePastureInAnother(); return; }

        // A copy of the template line renderer hosts the new Pasture component and draws its
        // outline.
        LineRenderer lineOb = Instantiate(baseLineRenderer);
        Pasture addedPasture = lineOb.AddComponent<Pasture>();

        addedPasture.idealAnimalAmount = idealAnimalAmount;
        addedPasture.bottomLeft = bRight;
        addedPasture.bottomRight = tLeft;
        addedPasture.topLeft = bLeft;
        addedPasture.topRight = tRight;

        lineOb.enabled = true;
        addedPasture.pastureOutline = lineOb;
        // The max corners are pushed out by one, so the float bounds cover the far cells in full.
        // Corners (0,0) and (3,2) give bounds from (0,0) to (4,3), with zero depth.
        addedPasture.pastureBounds = CreateBoundsFromCorners(bRight, tLeft+new Vector2(1,0), bLeft+new Vector2(0,1), tRight+new Vector2(1,1));
        addedPasture.StartFaderRoutine();

        lineOb.transform.position = addedPasture.pastureBounds.center;

        // At least four points are needed. They run counter-clockwise from the min corner around
        // the widened rectangle.
        if (lineOb.positionCount < 4) { lineOb.positionCount = 4; }
        lineOb.SetPositions(new Vector3[] {(Vector2)bRight, (tLeft+new Vector2(1,0)), (tRight+new Vector2(1,1)), (bLeft+new Vector2(0,1))});
        // Marker tiles go on the four corner cells themselves, not the widened points.
        pastureMarkerTilemap.SetTile((Vector3Int)bRight, pastureMarkerTile);
        pastureMarkerTilemap.SetTile((Vector3Int)tLeft, pastureMarkerTile);
        pastureMarkerTilemap.SetTile((Vector3Int)bLeft, pastureMarkerTile);
        pastureMarkerTilemap.SetTile((Vector3Int)tRight, pastureMarkerTile);

        pastures.Add(addedPasture);
    }

    /// <summary>
    /// The first pasture containing the position wins. Staying in the same pasture changes nothing,
    /// and moving to another removes the animal from the old list before adding it to the new one.
    /// </summary>
    void CheckIfInPasture(Animal animal, Vector2 animalPos) {
        if (pastures == null) { return;}
        
        Vector2 pos = animalPos;

        int max = pastures.Count; if (max <= 0) { return; }
        for (int i = 0; i < max; i++) {
            Pasture newPos = pastures[i];
            if (newPos.pastureBounds.Contains(pos)) {
                if (animal.pastureRef != null) {
                    if (animal.pastureRef != newPos) {
                        int preIndex = pastures.IndexOf(animal.pastureRef);
                        pastures[preIndex].currentAnimals.Remove(animal.transform);
                    } else { return; }
                }

                if (newPos.currentAnimals == null) { newPos.currentAnimals = new(); }
                newPos.currentAnimals.Add(animal.transform);

                animal.pastureRef = newPos;
                animal.hasPasture = true;

                return;
            }
        }

        // Outside every pasture the animal leaves its old list, which must still be in pastures,
        // and loses its pasture link.
        if (animal.hasPasture) {
            int preIndex = pastures.IndexOf(animal.pastureRef);
            pastures[preIndex].currentAnimals.Remove(animal.transform);
        }
        animal.pastureRef = null;
        animal.hasPasture = false;
    }

    /// <summary>
    /// Marks the first pasture under the position as hovered and clears all others. When none
    /// contains it, hover flags stay as they were.
    /// </summary>
    void CheckHoveringPasture(Vector2 animalPos) {
        if (pastures == null) { return;}
        
        Vector2 pos = animalPos;

        int max = pastures.Count; if (max <= 0) { return; }
        for (int i = 0; i < max; i++) {
            Pasture newPos = pastures[i];
            if (newPos.pastureBounds.Contains(pos)) { 
                newPos.hovered = true;
                foreach (Pasture removeHvr in pastures) {
                    if (removeHvr != newPos) {
                        removeHvr.hovered = false;
                    }
                } break; }
        }
    }

    /// <summary>
    /// Treats corners as inclusive cell indices, so the size adds one per axis. Minimum (2,3) and
    /// maximum (5,4) give a size of (4,2,1).
    /// </summary>
    public static BoundsInt CreateBoundsFromCorners(Vector2Int bottomLeft, Vector2Int bottomRight, Vector2Int topLeft, Vector2Int topRight)
    {
        // 1) Compute min/max X and Y
        int minX = Mathf.Min(bottomLeft.x, bottomRight.x, topLeft.x, topRight.x);
        int minY = Mathf.Min(bottomLeft.y, bottomRight.y, topLeft.y, topRight.y);

        int maxX = Mathf.Max(bottomLeft.x, bottomRight.x, topLeft.x, topRight.x);
        int maxY = Mathf.Max(bottomLeft.y, bottomRight.y, topLeft.y, topRight.y);

        // 2) Position = bottom-left corner
        Vector3Int pos = new Vector3Int(minX, minY, 0);

        // 3) Size = (width, height, 1)
        Vector3Int size = new Vector3Int(
            (maxX - minX) + 1,  // X tiles
            (maxY - minY) + 1,  // Y tiles
            1                   // Z is always 1 in 2D
        );

        return new BoundsInt(pos, size);
    }

    /// <summary>
    /// Uses float corners as exact edges, with no extra cell. Corners (0,0),(4,0),(0,3),(4,3) give
    /// center (2,1.5) and size (4,3,0). Because the depth is zero, Contains only matches points at
    /// z 0, which is where Vector2 positions land.
    /// </summary>
    public static Bounds CreateBoundsFromCorners(Vector2 bottomLeft, Vector2 bottomRight, Vector2 topLeft, Vector2 topRight) {
        // 1) Compute min/max X/Y
        float minX = Mathf.Min(bottomLeft.x, bottomRight.x, topLeft.x, topRight.x);
        float minY = Mathf.Min(bottomLeft.y, bottomRight.y, topLeft.y, topRight.y);

        float maxX = Mathf.Max(bottomLeft.x, bottomRight.x, topLeft.x, topRight.x);
        float maxY = Mathf.Max(bottomLeft.y, bottomRight.y, topLeft.y, topRight.y);

        // 2) Find center, set Z=0 (2D)
        Vector3 center = new Vector3(
            (minX + maxX) * 0.5f,
            (minY + maxY) * 0.5f,
            0f
        );

        // 3) Size = width & height, Z remains 0 if your bounding rect is strictly 2D.
        Vector3 size = new Vector3(
            (maxX - minX),
            (maxY - minY),
            0f
        );

        return new Bounds(center, size);
    }

    void Update_ButterflySpawnHandler(float delta) {
        // Once the total cap is reached, the timer no longer advances.
        if (spawnedButterflyAmount >= butterflyTotalCap) { return; }

        butterflyTimer += delta;
        if (butterflyTimer >= butterflySpawnRate) {
            // The timer resets to zero, so any overshoot past the spawn rate is dropped.
            butterflyTimer = 0;
            // The live limit scales with plant count: 20 plants give floor(20/7) = 2 butterflies.
            int max = (int)Math.Floor(allPlants.Count/7f);
            if (spawnedButterflyAmount < max) {
                Vector2 pos = GetOffScreenPosition();
                GameObject butterfly = Instantiate(prefabButterfly, pos, Quaternion.identity);
                butterfly.transform.localScale = Vector3.one * Random.Range(0.9f, 1.1f);
                SpriteRenderer i = butterfly.GetComponent<SpriteRenderer>();
                // Only hue varies, at full saturation and value, with a scale between 0.9 and 1.1.
                float randomHue = Random.value; // Random hue      
                i.color = Color.HSVToRGB(randomHue, 1f, 1f); // Full saturation & value
                spawnedButterflyAmount++;
            }
        }
    }

    void Update_ResolutionHandler() {
        // Resolution changes are applied once, through CallStrip, when the left mouse button is
        // released.
        if (currentlyAlteringResolution && !Input.GetMouseButton(0)) {
            currentlyAlteringResolution = false;
            CallStrip();
        }
    }

    void Update_CanvasFadeHandler(float delta) {
        if (currentFade != desiredFade) {
            // MoveTowards moves the alpha by at most fadeSpeed per second and stops exactly on the
            // target.
            currentFade = Mathf.MoveTowards(currentFade, desiredFade, fadeSpeed * delta);
            fadeOutGroup.alpha = currentFade;
        }
    }

    /// <summary>
    /// Advances every mover whose menu still exists, then removes finished ones.
    /// </summary>
    void Update_MenuMoveHandler(float delta) { int max = (currentlyMoving != null) ? currentlyMoving.Count : 0;
        if (max > 0) {
            foreach (var menuMover in currentlyMoving) {
                if (menuMover.Key != null) {
                    MoveMenuPolish(menuMover.Value, delta);
                }
            }
            
            // The loop works on a list copy because removing from the dictionary while enumerating
            // it would throw.
            List<KeyValuePair<RectTransform, MenuMover>> modList = currentlyMoving.ToList();
            bool skipAhead = false;
            for (int i = 0; i < max; i ++) {
                if (skipAhead) { skipAhead = false; i=0; max--; }
                var moveKeyPair = modList[i];
                MenuMover moveData = moveKeyPair.Value;
                if (moveData != null) {
                    if (moveData.moverDone) {
                        currentlyMoving.Remove(moveKeyPair.Key);
                        skipAhead = true;
                    }
                }
            }
        }
    }

    void Update_BuildModeChangeHandler(float delta) {
        // Outside build mode the move UI, overlay and grid are hidden, with the grid kept while
        // destruction mode uses it. Holding for at least one second or pressing the key enters
        // build mode and resets the hold time.
        if (!buildMode) {
            if (buildMoveUI_Ob.activeSelf) { buildMoveUI_Ob.SetActive(false); buildMoveUI_Target = null; }
            if (!destructionMode) { if (buildModeGrid.activeSelf) { buildModeGrid.SetActive(false); }}
            if (buildModeOverlayOutline.activeSelf) { buildModeOverlayOutline.SetActive(false); }
            
            if (buildEnableHoldTime >= 1 || GetKeyDown(saveManager.key_buildingMode.keycode)) {
                buildEnableHoldTime = 0;
                BuildModeButton();
            }
        } else {
            if (!buildModeGrid.activeSelf) { buildModeGrid.SetActive(true); }
            // On the first frame the overlay appears, the text mesh is rebuilt so its rendered
            // width is current. The shadow is then sized to that width plus a 50-unit margin.
            if (!buildModeOverlayOutline.activeSelf) { 
                buildModeOverlayOutline.SetActive(true);
                buildModeText.ForceMeshUpdate(true, true);
                Vector2 sizeAdapt = shadowBehindDestructNName.sizeDelta;
                float addBack = 50; //precomposed margin
                sizeAdapt.x = buildModeText.GetRenderedValues(true).x +addBack;
                shadowBehindDestructNName.sizeDelta = sizeAdapt;
            }
            // In build mode, the same key toggles it back.
            if (GetKeyDown(saveManager.key_buildingMode.keycode)) {
                BuildModeButton();
            }
        }
    }
}

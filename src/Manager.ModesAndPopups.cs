using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;
using System;
using MessagePack;
using MessagePack.Formatters;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LZ4;
using static Manager;
using Pathfinding;
using System.Diagnostics;
using TMPro;
using GameDataEditor;
using PortraitCapture;
using Autofill;
using static DialogueDataHolder;

public partial class Manager : MonoBehaviour{
    private void Update_WeatherHandler(float delta){ 
        weatherChangeTimer += delta;
        if(weatherChangeTimer >= weatherChangeCheckTimeInSeconds){
            weatherChangeTimer = 0.0f; 
            WeatherType maxValue = Enum.GetValues(typeof(WeatherType)).Cast<WeatherType>().Max();
            WeatherType random = (WeatherType) UnityEngine.Random.Range(0, (int) maxValue);
            currentWeather = random;
            SetWeather(random, true); 
            AudioManager _audioManager = audioManagerSet ? audioManager : AudioManager.instance != null? AudioManager.instance : FindAnyObjectByType<AudioManager>(); 
            DayNightHandler _dayNightHandler = DayNightHandler.instance != null? DayNightHandler.instance : FindAnyObjectByType<DayNightHandler>();
            _audioManager.StartPlayingSong(_dayNightHandler.nightTime, random); 
        }
        if(rainy){
            rainWetTimer += delta; 
            if(rainWetTimer >= rainWaterTime){
                rainWetTimer = 0.0f;  
                float randRainTimeAmount = UnityEngine.Random.Range(1.5f,3.25f);
                rainWaterTime = randRainTimeAmount;
                List<FarmTileData> currRain = GetAnyUnwateredTile(5);
                if(currRain != null){
                    foreach(FarmTileData tile in currRain){
                        if(tile != null){
                            WaterTile(tile, true);
                        }
                    }
                } 
            }
        }
        if(foggy){
            targetRainIntensity = lightFog? 0.55f : 0.72f;
            currentRainIntensity = Mathf.MoveTowards(currentRainIntensity, targetRainIntensity, delta / 9f); 
            if(currentRainIntensity != targetRainIntensity){ 
                DayNightHandler.instance.anim.SetFloat("cloudIntensity", currentRainIntensity); 
            }
            
            targetFogIntensity = lightFog? 0.005f : 0.015f;
            currentFogIntensity = Mathf.MoveTowards(currentFogIntensity, targetFogIntensity, delta / 30f); 
            WeatherFogController.instance.fogStrength = currentFogIntensity;
            WeatherFogController.instance.baseOverlayStrength = currentFogIntensity / 4.0f;  
            rainWetTimer += delta; 
            if(rainWetTimer >= rainWaterTime){ 
                rainWetTimer = 0.0f;   
                float randRainTimeAmount = lightFog? UnityEngine.Random.Range(8f,14.5f) : UnityEngine.Random.Range(6.5f,11f);
                if(brain_WaterableTiles != null && brain_WaterableTiles.Count > 10.0f){ 
                    randRainTimeAmount = lightFog? UnityEngine.Random.Range(6.0f,9.0f) : UnityEngine.Random.Range(4.5f,7.0f);
                }
                rainWaterTime = randRainTimeAmount;
                List<FarmTileData> currRain = GetAnyUnwateredTile(1);
                if(currRain != null){
                    foreach(FarmTileData tile in currRain){
                        if(tile != null){
                            WaterTile(tile, true);
                        }
                    }
                } 
            }
        }else{
            targetFogIntensity = 0.0f;
            currentFogIntensity = Mathf.MoveTowards(currentFogIntensity, targetFogIntensity, delta / 20f);
            WeatherFogController.instance.fogStrength = currentFogIntensity;
            WeatherFogController.instance.baseOverlayStrength = currentFogIntensity / 4.0f;
        }
        if(cloudy){
            targetRainIntensity = 1f;
            currentRainIntensity = Mathf.MoveTowards(currentRainIntensity, targetRainIntensity, delta / 4f); 
            if(currentRainIntensity != targetRainIntensity){ 
                DayNightHandler.instance.anim.SetFloat("cloudIntensity", currentRainIntensity); 
            }
        }
        if(!rainy && !thunder && !cloudy && !foggy){
            targetRainIntensity = 0f;
            currentRainIntensity = Mathf.MoveTowards(currentRainIntensity, targetRainIntensity, delta / 9f); 
            if(currentRainIntensity  != targetRainIntensity){ 
                DayNightHandler.instance.anim.SetFloat("cloudIntensity", currentRainIntensity); 
            }
        }
        if(thunder){
            thunderTimer += delta;
            if(thunderTimer >= thunderSoundTime){
                thunderSoundTime = UnityEngine.Random.Range(15f,90f);
                thunderTimer = 0.0f;
                if(audioManagerSet){
                    AudioClip[] clips = audioManager.thunderSounds;
                    audioManager.PlayAudio_SoundEffect(clips[UnityEngine.Random.Range(0,clips.Length)],1.15f, "weather_thunder", null, audioManager.weatherSource, false, false, 2f);
                }
            }
        }
    }

    private void Update_DestructionMode(){
        if(previousDestructionMode != destructionMode){
            previousDestructionMode = destructionMode;
            if(destructionMode){
                if(!destructionOutline.activeSelf){
                    destructionOutline.SetActive(true);
                    destructionModeText.ForceMeshUpdate(true, true);
                    Vector2 shadowPos =shadowBehindDestructNName.sizeDelta;
                    shadowPos.x = destructionModeText.GetRenderedValues(true).x + 50;
                    shadowBehindDestructNName.sizeDelta = shadowPos;
                }
                if(!buildModeGrid.activeSelf){buildModeGrid.SetActive(true);}
            }else{
                destructionOutline.SetActive(false);
                if(buildModeGrid.activeSelf){buildModeGrid.SetActive(false);}
                ResetDestructionMode();
            }
        }
    }

    public void BuildModeButton(){
        if(destructionMode){ destructionMode = false; CheckDestructionMode(); }
        buildMode = !buildMode;
        DisableAxeNSickle();
        CheckBuildMode();
    }

    public void CheckBuildMode(){
        if(!buildMode){
            farmNameUIMenu.gameObject.SetActive(true);
            shadowBehindDestructNName.gameObject.SetActive(false);
        }else{
            if(!tutorial_buildMoveDone){Enable_Tutorial_BuildMove(true);}
            shadowBehindDestructNName.gameObject.SetActive(true);
            farmNameUIMenu.gameObject.SetActive(false);
        }
        //clear variables.
        if(buildMode && buildingToPlace != null){
            buildingToPlace = null; 
        }
        if(!buildMode){
            if(buildMove_IsMoving || buildMoveUI_Target != null){
                ResetBuildingMove();
            }
        }
        SelectTool(buildingModeToolImage, buildMode);
        destructionListUI.gameObject.SetActive(destructionMode);
        mm_FullGroupToMove.gameObject.SetActive(!destructionMode);
    }

    public void DestructionModeButton(){
        if(buildMode){ buildMode = false; CheckBuildMode(); }
        destructionMode = !destructionMode;
        DisableAxeNSickle();
        CheckDestructionMode();
        if(destructionMode){
            if(!tutorial_buildDestructionDone){Enable_Tutorial_BuildDestruction(true);}
            if(buildingToPlace != null){ buildingToPlace = null; }
        }
        SelectTool(destructionToolImage, destructionMode);
        if(destructionMode && !sorting){SortingVisible(); destructionEnabledSorting = true;}
    }

    private void CheckDestructionMode(){
        try{
            if(!destructionMode){
                farmNameUIMenu.gameObject.SetActive(true);
                shadowBehindDestructNName.gameObject.SetActive(false);
                if(destructionList == null){destructionList = new List<DestructionListItem>();}
                if(destructionList.Count > 0){ ClearDestructionList(); }    
            }else{
                shadowBehindDestructNName.gameObject.SetActive(true);
                farmNameUIMenu.gameObject.SetActive(false);
            }
            destructionListUI.gameObject.SetActive(destructionMode);
            mm_FullGroupToMove.gameObject.SetActive(!destructionMode);
        }catch(Exception err){
            StackTrace st     = new StackTrace(err, true);
            StackFrame last   = st.GetFrame(st.FrameCount-1); 
            int num1     = last.GetFileLineNumber();
            UnityEngine.Debug.LogError("Manager.CheckDestructionMode() : Error, (source:" + num1 + ") "+ err.Message);
        }
    }

    void AreaPlantCheckSprite(){
        LanguageHandler languageHandling = LanguageHandler.Instance != null? LanguageHandler.Instance : FindFirstObjectByType<LanguageHandler>();
        if(areaPlant){
            if(ap_butHover == null){ap_butHover = ap_areaPlantButton.gameObject.GetComponent<ButtonHover>();}
            Translator trans = ap_areaPlantButton.gameObject.GetComponent<Translator>();
            trans.storeBaseKey = "ui.seedplacemode.area";
            trans.GetReference();
            trans.ReloadKey();
            ap_areaPlantIcon.sprite = ap_ButtonSprites[Convert.ToInt32(areaPlant)];
        }else{
            if(ap_butHover == null){ap_butHover = ap_areaPlantButton.gameObject.GetComponent<ButtonHover>();}
            Translator trans = ap_areaPlantButton.gameObject.GetComponent<Translator>();
            trans.storeBaseKey = "ui.seedplacemode.individual";
            trans.GetReference();
            trans.ReloadKey();
            ap_areaPlantIcon.sprite = ap_ButtonSprites[Convert.ToInt32(areaPlant)]; 
        }
        if(ap_areaPlantButtonImage == null){ap_areaPlantButtonImage = ap_areaPlantButton.GetComponent<Image>();}
        if(ap_areaPlantButtonImage != null){
            SelectTool(ap_areaPlantButtonImage, areaPlant);
        }
    }

    public void AreaPlantButton(){ AreaPlantButton_Internal(); AreaPlantButtonClickPopupStuff();}
    void AreaPlantButton_Internal(){ 
        areaPlant = !areaPlant;
        if(!areaPlant){AP_DenyPlant();}
        AreaPlantCheckSprite();
    }
    void AreaPlantButtonClickPopupStuff(){
        if(areaPlant){
            dp_currentDescription = ap_butHover.hoverText;
            dp_descriptionPopupActive = true;
            dp_InWorldPos = ap_areaPlantButton.transform.position;
            dp_set = false;
            
        }else{
            dp_currentDescription = ap_butHover.hoverText;
            dp_descriptionPopupActive = true;
            dp_InWorldPos = ap_areaPlantButton.transform.position;
            dp_set = false;
        }  
        return;
    }

    public int GetLandPurchasePrice(){
        int price = 5 + Convert.ToInt32(Math.Floor((double) (purchasedTileAmount / 15f)));
        if(price > 100){price = 100;}
        return price;
    }

    void PurchaseLand(bool mouseDown){
        if(!sideBarOpen || sb_locked){
            bool purchasingSuccessful = false;
            int sbPrice = GetLandPurchasePrice();
            if(GoldCurrency >= sbPrice){
                dirtyFarmBounds = true;
                changedFarm = true;
                purchasingSuccessful = true;
                purchasedTileAmount++;
                GoldCurrency -= sbPrice; 
                Vector2Int tilePos = hoveredData.tilePos;
                SpriteRenderer objectRef = hoveredData.objectRef;
                PlantDataHolder foundPlantDataHolder;
                if(objectRef != null && objectRef.TryGetComponent<PlantDataHolder>(out foundPlantDataHolder)){
                    FarmTileData planted_tile = foundPlantDataHolder.dataRef;
                    Vector2Int checkable_pos = tilePos;
                    HarvestPlant(checkable_pos, null, planted_tile, true);
                }
                 
                hoveredData.locked = false; 
                hoveredData.purchasable = false;
                overPurchasable = false;
                farmTilemap.SetTile((Vector3Int)tilePos, farm_Empty);  
                buildingToPlace = null;
                placingPergola = false;
                CheckRiverObjectsInTile(tilePos);
                Journal.UpAchievementStat(AchievementStat.tilesExpanded, 1,false);
                CalculateFarmArea();
            }else{
                CurrencyLow("PurchaseLand"); 
            }
            if(purchasingSuccessful){
                CheckTile(); 
                CheckPurchasableLand(); 
            }
        }else if(mouseDown && !sb_locked){
            CloseOtherMenus("");
            CheckMenu();
        } 
    }

    public void CheckRiverObjectsInTile(Vector2Int tilePos){
        if(tilePos.y <= -15){
            if(riverManager == null){riverManager = RiverDetailManager.instance != null? RiverDetailManager.instance : FindAnyObjectByType<RiverDetailManager>();}
            if(riverManager != null){riverManager.CheckFarmTileForRiverObjects(tilePos);}
        }
    }

    void CurrencyLow(string functionName){
        if(!currencyTooLowCheck){
            currencyTooLowCheck = true;
            Popup_NotEnoughMoney();
            if(audioManagerSet){
                AudioClip[] denySounds = audioManager.denySounds;
                audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f); 
            }
        }
    }

    public void Popup_AutoSeedersUnOwned(){  
        PopupController.instance.RecieveItem(null, 0, "error.autoseeder.unowned");
    } 

    public void Popup_AutoSeedersNoTiles(){ 
        PopupController.instance.RecieveItem(null, 0, "error.autoseeder.notilesremaining");
    }

    public void Popup_AutoSeedersAlreadyTargeted(){
        PopupController.instance.RecieveItem(null, 0, "error.autoseeder.alreadytargeted");
    }

    public void Popup_AutoSeedersAdjacent(){
        PopupController.instance.RecieveItem(null, 0, "error.autoseeder.adjacent");
    }

    public void Popup_CantPlaceOverTree(){
        PopupController.instance.RecieveItem(null, 0, "error.cantplaceabovetree");
    }

    public void Popup_CantPlaceOverUnowned(){
        PopupController.instance.RecieveItem(null, 0, "error.cantplaceunowned");
    }

    public void Popup_NothingToDestroy(){
        PopupController.instance.RecieveItem(null, 0, "error.nothingtodestroy"); 
    }

    public void Popup_CantCreatePastureInAnother(){
        PopupController.instance.RecieveItem(null, 0, "error.withinotherpasture");
    }

    public void Popup_NoBuildingsInSelectedArea(){
        PopupController.instance.RecieveItem(null, 0, "error.nobuildingsinlayer");
    }

    public void Popup_CantPlaceNoMoney(){
        PopupController.instance.RecieveItem(null, 0, "error.cantplacenomoney");
    }

    public void Popup_CantPlaceTree(){ 
        PopupController.instance.RecieveItem(null, 0, "error.cantplacetree");
    }
    public void Popup_CantPlaceSeed(){
        PopupController.instance.RecieveItem(null, 0, "error.cantplaceseed");
        
    }
    public void Popup_NoLayersSelected(){
        PopupController.instance.RecieveItem(null, 0, "error.nolayers");
    }
    public void Popup_CantDestroyBecausePlant(){
        PopupController.instance.RecieveItem(null, 0, "error.hasplantblockdestroy");
    }

    public void Popup_CantDestroyThisBuilding(){
        PopupController.instance.RecieveItem(null, 0, "error.cantdestroythis");
    }
    
    public void Popup_NotEnoughMoney(){
        PopupController.instance.RecieveItem(null, 0, "error.nomoney" + noMoneyCycler);
        noMoneyCycler++;
        if(noMoneyCycler > 2){noMoneyCycler = 0;}
        
    }

    public void Popup_OutOfMoney(){
        PopupController.instance.RecieveItem(null, 0, "error.outofmoney");
    }

    void AreaPlantingNMarkingHandler(Vector3Int cellPos, Vector3 target, bool mouseDown, bool mouseHeld, bool mouseUp, bool rightDown, bool rightHeld, bool rightUp){
        try{
            bool holdingShiftKey = false;
            if(destructionMode || sickleTool || (areaPlant && plantToPlant != null)){
                if((sickleTool && holdingShiftKey) || destructionMode || areaPlant || (holdingShiftKey == false && (rightHeld || rightDown || rightUp))){
                    if(holdingShiftKey == false && (rightHeld || rightDown || rightUp)){
                        if(rightDown){ 
                            if(overOwnedLand && (ap_waitingForConfirm || !ap_startedDrag)){
                                ap_startPos = cellPos; ap_endPos = cellPos; ap_startedDrag = true; ap_waitingForConfirm = false;
                            }
                        }else if(overOwnedLand && rightHeld){
                            if(ap_startedDrag && ap_endPos != cellPos){  
                                if(audioManagerSet){audioManager.PlayAudio_SoundEffect(audioManager.areaDragSounds[UnityEngine.Random.Range(0,audioManager.areaDragSounds.Length)],0.9f, "areaDrag_move", null, null, false, false, 2f);}
                                ap_endPos = cellPos; AP_SetMarkedArea();
                            }
                        }else if(rightUp && ap_startedDrag){
                            ap_endPos = cellPos; ap_waitingForConfirm = true; ap_startedDrag = false; 
                        }
                    }else if(mouseDown){
                        if(overOwnedLand && (ap_waitingForConfirm || !ap_startedDrag)){
                            if(holdingShiftKey && !sickleTool){
                                FarmTileData tile = GetFarmTileAt(cellPos.x, cellPos.y);
                                if(destructionMode || (tile != null && tile.isDirt && areaPlant && !destructionMode)){
                                    holdingDownSeedPlace = true; ap_startPos = cellPos; ap_endPos = cellPos; ap_startedDrag = true; ap_waitingForConfirm = false; 
                                }
                            }else{
                                ap_startPos = cellPos; ap_endPos = cellPos; ap_startedDrag = true; ap_waitingForConfirm = false;
                            }
                            
                        }
                    }else if(overOwnedLand && mouseHeld){
                        if(ap_startedDrag && ap_endPos != cellPos){   
                            if(audioManagerSet){audioManager.PlayAudio_SoundEffect(audioManager.areaDragSounds[UnityEngine.Random.Range(0,audioManager.areaDragSounds.Length)],0.9f, "areaDrag_move", null, null, false, false, 2f);}
                            ap_endPos = cellPos; AP_SetMarkedArea();
                        }
                    }else if(mouseUp && ap_startedDrag){
                        ap_endPos = cellPos; ap_waitingForConfirm = true; ap_startedDrag = false; 
                        bool point = ap_startPos == ap_endPos;
                        if(areaPlant && !destructionMode && point){
                            AP_ConfirmPlant();
                        }else if(destructionMode && point){
                            AddAllBuildingsInMarkedArea();
                        }
                    }
                }else if((holdingShiftKey == false && (rightHeld || rightDown || rightUp)) || (holdingShiftKey && sickleTool)){
                    if(rightDown || (mouseDown && holdingShiftKey)){
                        if(overOwnedLand && (ap_waitingForConfirm || !ap_startedDrag)){
                            ap_endPos = cellPos; ap_startPos = cellPos; ap_startedDrag = true; ap_waitingForConfirm = false;
                        }
                    }else if(overOwnedLand && (rightHeld || (mouseHeld && holdingShiftKey))){
                        if(ap_startedDrag && ap_endPos != cellPos){  
                            if(audioManagerSet){audioManager.PlayAudio_SoundEffect(audioManager.areaDragSounds[UnityEngine.Random.Range(0,audioManager.areaDragSounds.Length)],0.9f, "areaDrag_move", null, null, false, false, 2f);}
                            ap_endPos = cellPos; AP_SetMarkedArea();
                        }
                    }else if((rightUp || (mouseUp && holdingShiftKey)) && ap_startedDrag){
                        ap_endPos = cellPos; ap_waitingForConfirm = true; ap_startedDrag = false; 
                    }
                }
            }else if((holdingShiftKey == false && (rightHeld || rightDown || rightUp)) || (holdingShiftKey && sickleTool)){
                if(rightDown || (mouseDown && holdingShiftKey)){
                    if(overOwnedLand && (ap_waitingForConfirm || !ap_startedDrag)){
                        ap_endPos = cellPos; ap_startPos = cellPos; ap_startedDrag = true; ap_waitingForConfirm = false;
                    }
                }else if(overOwnedLand && (rightHeld || (mouseHeld && holdingShiftKey))){
                    if(ap_startedDrag && ap_endPos != cellPos){  
                        if(audioManagerSet){audioManager.PlayAudio_SoundEffect(audioManager.areaDragSounds[UnityEngine.Random.Range(0,audioManager.areaDragSounds.Length)],0.9f, "areaDrag_move", null, null, false, false, 2f);}
                        ap_endPos = cellPos; AP_SetMarkedArea();
                    }
                }else if((rightUp || (mouseUp && holdingShiftKey)) && ap_startedDrag){
                    ap_endPos = cellPos; ap_waitingForConfirm = true; ap_startedDrag = false; 
                }
            }else if(ap_startedDrag){
                if(rightHeld == false || (holdingShiftKey && mouseHeld == false)){
                    ap_endPos = cellPos; ap_waitingForConfirm = true; ap_startedDrag = false; 
                }
            }
        }catch(Exception err){
            StackTrace st     = new StackTrace(err, true);
            StackFrame last   = st.GetFrame(st.FrameCount-1); 
            int num1     = last.GetFileLineNumber();
            UnityEngine.Debug.LogError("ERROR in AreaPlantingNMarkingHandler : (source:" + num1 + ") "+ err.Message);
        }
    }

    // Places a plant or a building on the hovered tile
    void PlacePlantOrBuilding(Vector3Int cellPos, Vector3 target, bool mouseDown, bool mouseHeld, float delta){
        if(sideBarOpen && mouseDown && !sb_locked){
            CloseOtherMenus("");
            CheckMenu();
        }
        if(cs_Empty){return;}
        // Places buildings.
        if(buildingToPlace != null && (mouseDown || mouseHeld)){
            if(lastCheckedPos != cellPos){  
                lastCheckedPos = cellPos; 
                FarmTileData tile = hoveredData;
                if(tile != null){
                    if(buildingToPlace.notPurchasable || (buildingToPlace.specialBuildingType == SpecialBuildingType.TreeTap) || (!buildingToPlace.notPurchasable && tile.objectRef == null)){
                        if(GoldCurrency >= buildingToPlace.cost){
                            FullBuildingPlacement(tile, buildingToPlace, placable, mouseDown, mouseHeld);
                            CheckTile();
                        }else{
                            CurrencyLow("PlacePlantOrBuilding"); 
                        }
                    }
                }
                plantNullChecked = false;
            }
        }else if(!areaPlant && plantToPlant != null && (mouseDown || mouseHeld)){ // Places Plants
            if(lastCheckedPos != cellPos){
                lastCheckedPos = cellPos;
                bool goldPurchase = plantToPlant.amountInStack <= 0 && GoldCurrency >= plantToPlant.itemRef.cost; 
                if(plantToPlant.amountInStack > 0 || goldPurchase){
                    FarmTileData tileData = GetFarmTileAt(cellPos.x, cellPos.y);
                    if(IsPlantable(tileData, plantToPlant)){
                        if(mouseDown){
                            holdingDownSeedPlace = true;
                        }
                        Item item = plantToPlant.itemRef;
                        PlantData randPlant = item.linkedPlant[UnityEngine.Random.Range(0, item.linkedPlant.Length)];
                        CreateSeedObject(ref tileData, randPlant, target, true, delta);
                        if(goldPurchase){
                            GoldCurrency -= plantToPlant.itemRef.cost;
                        }else{
                            plantToPlant.amountInStack--;
                        }
                        UpdateItemDisplayInInventory(plantToPlant);
                        
                    }else{
                        if(plantToPlant != null && plantToPlant.itemRef != null && plantToPlant.itemRef.linkedPlant[0] != null && plantToPlant.itemRef.linkedPlant[0].pollenType == PollenType.Tree){
                            Popup_CantPlaceTree();
                        }else{
                            Popup_CantPlaceSeed();
                        }
                    }
                }else if(!goldPurchase){
                    Popup_NotEnoughMoney();
                }
                plantNullChecked = false;
            }
            
        }
    }
    public void FullBuildingPlacement(FarmTileData tile, BuildingData buildToPlace, bool placeable, bool mouseDown, bool mouseHeld, bool fromSave = false){
        if(buildToPlace.isObject && (mouseDown || fromSave)){ // Mouse Down, or from save
            CreateBuilding(tile, buildToPlace, false);  
            if(!fromSave){ 
                if(buildToPlace.notPurchasable || buildToPlace.specialBuildingType != SpecialBuildingType.None){
                    InventoryItem bItem = inventory.Find(x => x.itemRef.forBuilding && x.itemRef.linkedBuilding == buildToPlace);
                    if(bItem != null){ 
                        if(RemoveItemFromInventory(bItem.itemRef, 1, true) == false){
                            if(buildToPlace.notPurchasable){ 
                                buildingToPlace = null; // Clear
                            } 
                        }
                    }else{
                        UnityEngine.Debug.Log("Failed To Find Inventory Item that belongs to this Building."); 
                        if(buildToPlace.notPurchasable){ 
                            buildingToPlace = null; // Clear
                        }else{GoldCurrency -= buildToPlace.cost; }
                    }
                }else{
                    UnityEngine.Debug.Log("Did Not Use an Item that had this building linked"); 
                    GoldCurrency -= buildToPlace.cost;
                }   
                Journal.UpAchievementStat(AchievementStat.decorationsPlaced, 1, false);
            }  
            if(started){ReScan(mousePos);}
            if(!fromSave){
                EmitParticles(particle_HarvestDust, 9, (Vector2) tile.tilePos + new Vector2(0.5f, 0.5f));
                if(audioManagerSet){
                    AudioClip[] clips = audioManager.buildingPlace;
                    audioManager.PlayAudio_SoundEffect(clips[UnityEngine.Random.Range(0,clips.Length)],0.6f, "building_place", null, null, false, false, 2f);
                }
            }
            if(DayNightHandler.instance.nightTime){DayNightHandler.instance.CheckLights();}
        }else if(buildToPlace.isTile && ((mouseHeld && !fromSave) || fromSave)){ // Mouse Held, or from save
            if(PlaceBuilding(tile, buildToPlace, placeable, fromSave) && !fromSave){ // Placing Buildings
                if(buildToPlace.notPurchasable || buildToPlace.specialBuildingType != SpecialBuildingType.None){
                    InventoryItem bItem = inventory.Find(x => x.itemRef.forBuilding && x.itemRef.linkedBuilding == buildToPlace);
                    if(bItem != null){ 
                        if(RemoveItemFromInventory(bItem.itemRef, 1, true) == false){
                            if(buildToPlace.notPurchasable){ 
                                buildingToPlace = null; // Clear
                            } 
                        }
                    }else{
                        if(buildToPlace.notPurchasable){ 
                            buildingToPlace = null; // Clear
                        }else{GoldCurrency -= buildToPlace.cost; }
                    }
                }else{
                    GoldCurrency -= buildToPlace.cost;
                }  
                Journal.UpAchievementStat(AchievementStat.decorationsPlaced, 1, false);
            } 
        }
    }

    // Checks is Seed can be Planted
    bool IsPlantable(FarmTileData tile, InventoryItem seed){
        if(tile != null){
            if(!tile.locked && tile.objectRef == null){
                if(tile.isDirt || tile.isWaterTile){
                    if(!tile.isOccupied && !tile.isDetailed){  
                        if(tile.isWaterTile ? (seed != null && seed.itemRef.linkedPlant[0].isWaterPlant) : ((seed != null && !seed.itemRef.linkedPlant[0].isWaterPlant))){
                            return ((tile.isCovered && seed != null && seed.itemRef.linkedPlant[0].pollenType != PollenType.Tree) || !tile.isCovered); 
                        }
                    }
                }
            }
        }
        return false;
    }

    // Tiles only
    bool IsAPlant(FarmTileData tile){
        if(tile != null && tile.objectRef != null){
            if(tile.isDirt || tile.isWaterTile){
                if(tile.isPlanted && tile.cropData != null){
                    return true;
                } 
            } 
        }
        return false;
    }

    private void SetSortingVisibility(){
        sortingChangeButtons.SetActive(sorting);
        sortingButtonRef.sprite = sortingVisibility[sorting? 1 : 0];
    }

    public void SortingVisible(){
        sorting = !sorting;
        sortingChangeButtons.SetActive(sorting);
        sortingButtonRef.sprite = sortingVisibility[sorting? 1 : 0];
    }

    public void SortingChangeLayer(int change){
        int newSortingGroup = sortingGroup + change;
        SetSortingLayerTo(newSortingGroup);
    } 

    private void SetSortingLayerTo(int layer){
        if(sortingGroup != layer){
            if(layer < 0 || layer > maxSortGroup){
                UnityEngine.Debug.LogError("SetSortingLayerTo(" + layer + ") : ERROR || Trying To Set To A Non-Existent Layer");
            }else{
                sortingGroup = layer;
                if(sortingGroup == maxSortGroup){
                    sortingButtonUp.interactable = false;
                    sortingButtonDown.interactable = true;
                }else if(sortingGroup == 0){
                    sortingButtonDown.interactable = false;
                    sortingButtonUp.interactable = true;
                }else{
                    sortingButtonUp.interactable = true;
                    sortingButtonDown.interactable = true;
                }
                SetSortingLayerText();
            }
        } 
    }

    void SetSortingLayerText(){
        sortingLayerText.text = sortingGroup.ToString();
        popup_sortChanged = true;
    }

    bool IsASteamDeck(){
        return Steamworks.SteamUtils.IsSteamRunningOnSteamDeck();
    }
    
    bool CheckSteamDeckNForceFullscreenIfSo(){
        #if !UNITY_WEBGL || UNITY_EDITOR
        if(IsASteamDeck()){
            return true;
        }
        #endif
        return false;
    }

    bool IsRunningOnSteamDeck(){
        return System.Environment.GetEnvironmentVariable("STEAM_DECK") == "1";
    }
 
}

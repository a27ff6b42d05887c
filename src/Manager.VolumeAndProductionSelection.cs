public partial class Manager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Converts a linear slider value to decibels for the mixer's "SFX" parameter as 20 ×
    /// log10(vol). For example, vol 1 gives 0 dB, 0.5 gives about -6.02 dB and 0.1 gives -20 dB.
    /// </summary>
    public void ChangeSFXVol(float vol)
    {
        this.audioMixer.SetFloat("SFX", UnityEngine.Mathf.Log10(vol) * 20f);
    }

    public void Settings_ChangeMusicVol(float vol)
    {
        // Calls are ignored unless the game has started or the main menu is showing.
        if (!((this.started) || (this.mainMenu.gameObject.activeSelf))) {
        return;
        }
        // The AudioManager lookup is cached. It prefers the static instance and otherwise searches
        // the scene. The flag is set only when a manager is found, so a failed lookup is retried
        // on the next call.
        if (!(audioManagerSet)) {
        audioManager = (AudioManager.instance == null) ? UnityEngine.Object.FindAnyObjectByType<AudioManager>() : AudioManager.instance;
        if (audioManager != null) {
        audioManagerSet = true;
        }
        }
        if (!(audioManagerSet)) {
        return;
        }
        // The stored volume is always updated. The mixer is changed only once m_fadeDone is true,
        // so during a fade the new value is held on the AudioManager and the mixer is not touched
        // here.
        audioManager.musicVol = vol;
        if (audioManager.m_fadeDone) {
        this.ChangeMusicVol(vol);
        }
    }

    public void ChangeMusicVol(float vol)
    {
        // Uses the same linear-to-decibel conversion as ChangeSFXVol, applied to the mixer's
        // "Music" parameter.
        this.audioMixer.SetFloat("Music", UnityEngine.Mathf.Log10(vol) * 20f);
    }

    public void Settings_ChangeWeatherVol(float vol)
    {
        // Follows the same guard, cached lookup and fade-gated update as Settings_ChangeMusicVol,
        // but uses weatherVol and w_fadeDone.
        if (!((this.started) || (this.mainMenu.gameObject.activeSelf))) {
        return;
        }
        if (!(audioManagerSet)) {
        audioManager = (AudioManager.instance == null) ? UnityEngine.Object.FindAnyObjectByType<AudioManager>() : AudioManager.instance;
        if (audioManager != null) {
        audioManagerSet = true;
        }
        }
        if (!(audioManagerSet)) {
        return;
        }
        audioManager.weatherVol = vol;
        if (audioManager.w_fadeDone) {
        this.ChangeWeatherVol(vol);
        }
    }

    public void ChangeWeatherVol(float vol)
    {
        this.audioMixer.SetFloat("Weather", UnityEngine.Mathf.Log10(vol) * 20F);
    }

    public static System.String TimeFromSeconds(float current)
    {
        // Inputs at or above the largest TimeSpan are clamped to its maximum. Only the Hours,
        // Minutes and Seconds components are formatted, each shown only when greater than zero.
        // For example, 8115 gives "2h 15m 15s", 300 gives "5m " with a trailing space, and
        // anything under one second gives an empty string.
        System.TimeSpan timeSpan = (current < System.TimeSpan.MaxValue.TotalSeconds) ? System.TimeSpan.FromSeconds((double)current) : System.TimeSpan.FromSeconds(System.TimeSpan.MaxValue.TotalSeconds);

		// Format: "15s"
		string secondsText = (timeSpan.Seconds > 0) ? string.Format("{0}s", timeSpan.Seconds) : string.Empty;

		// Format: "2h 15m 5s" (Shows All)
		string minutesText = (timeSpan.Minutes > 0) ? string.Format("{0}m ", timeSpan.Minutes) : string.Empty;
		string hoursText = (timeSpan.Hours > 0) ? string.Format("{0}h ", timeSpan.Hours) : string.Empty;
		
        return $"{hoursText}{minutesText}{secondsText}";
    }

    public void CloseSeedPopup()
    {
        // The two seed tutorial parts are completed in order, and each call finishes at most one
        // part. Once both flags are true the method does nothing.
        if (!(seedTutorialPart1)) {
            seedTutorialPart1 = true;
			SaveManager.DoSave(SaveManager.SaveType.Menu, false);
            this.SeedTutorial_Popup.SetActive(false);
            // After part 1 closes, seedPopupTutorial is scheduled through Invoke 0.4 s later, but
            // only when a plant is selected and its stack is empty. That call then finds part 1
            // done and shows part 2.
            if ((this.plantToPlant != null) && (this.plantToPlant.amountInStack <= 0)) {
            this.Invoke(this.seedPopupTutorial, 0.4f);
            }
            return;
        }

        if (!(seedTutorialPart2)) {
            seedTutorialPart2 = true;
			SaveManager.DoSave(SaveManager.SaveType.Menu, false);
            this.SeedTutorial_Popup.SetActive(false);
            return;
        }
    }

    public void SeedPopupTutorial()
    {
        // Shows the first unfinished step: seed part 1, then seed part 2, then the list tutorial
        // object. Once all three are done, the method shows nothing.
        string str = "tutorial.seed.part1";
        if (!(seedTutorialPart1)) {
            // The main and shadow texts receive the same key and are reloaded together, so both
            // display the same translated line.
            this.SeedTutorial_MainText.storeBaseKey = str;
            this.SeedTutorial_ShadowText.storeBaseKey = str;
            this.SeedTutorial_MainText.ReloadKey();
            this.SeedTutorial_ShadowText.ReloadKey();
            this.SeedTutorial_Popup.SetActive(true);
            return;
        }

        string str2 = "tutorial.seed.part2";
        if (!(seedTutorialPart2)) {
            this.SeedTutorial_MainText.storeBaseKey = str2;
            this.SeedTutorial_ShadowText.storeBaseKey = str2;
            this.SeedTutorial_MainText.ReloadKey();
            this.SeedTutorial_ShadowText.ReloadKey();
            this.SeedTutorial_Popup.SetActive(true);
            return;
        }

        if (!(saveShowListTut)) {
            this.showListTutorialOb.SetActive(true);
            return;
        }
    }

    public void SaveViaButton()
    {
        // Saves both save types and then refreshes the "last saved" label at once, without waiting
        // for the next timer tick.
        SaveManager.DoSave(SaveManager.SaveType.Both, true);
        UnityEngine.Debug.Log("Called Save Via Pause Button");
        this.CheckSaveTimerForSaveButton();
    }

    private void CheckSaveTimerForSaveButton()
    {
        // The SaveManager is resolved lazily, preferring the static instance over a scene search.
        // The result is kept in the field for later calls.
        if (this.saveManager == null) {
            this.saveManager = ((SaveManager.instance != null) ? SaveManager.instance : UnityEngine.Object.FindAnyObjectByType<SaveManager>());
        }

        float num = this.saveManager.TimeSinceLastSave;
        // Below 60 s the label shows whole seconds, and from 60 s upward whole minutes. For
        // example, 45.7 gives "45s" and 150 gives "2m".
        string arg = (num < 60F) ? $"{UnityEngine.Mathf.FloorToInt(num)}s" : $"{UnityEngine.Mathf.FloorToInt(num / 60F)}m";
        LanguageHandler instance = LanguageHandler.Instance;
        string translation = instance.GetTranslation("ui.pause.lastsaved");
        string translation2 = instance.GetTranslation("ui.pause.ago");
        // The label is built from two translation keys with the elapsed time between them,
        // separated by spaces.
        string str = $"{translation} {arg} {translation2}";
        this.saveButtonLastSaveText.SetText(str);
    }

    private System.Collections.IEnumerator UpdateSaveButtonTimer()
    {
        // The label is refreshed immediately if the pause menu is open, and after that once per
        // YieldCache._waitForSeconds1 wait. The loop never exits, so it runs until the coroutine
        // is stopped or its GameObject is deactivated or destroyed.
        if (this.pauseMenuActive) {
            this.CheckSaveTimerForSaveButton();
        }

        while (true) {
            yield return YieldCache._waitForSeconds1;

            if (this.pauseMenuActive) {
                this.CheckSaveTimerForSaveButton();
            }
        }
    }

    //UPGRADE MENUS
    public void ChangeLevelupUpgradeAmount(int amount)
    {
        // The amount has a floor of 1 but no upper limit. For example, 3 + (-5) = -2, which is
        // raised to 1.
        this.levelupUpgradeAddAmount += amount;
        if (this.levelupUpgradeAddAmount < 1) {
            this.levelupUpgradeAddAmount = 1;
        }

        this.CheckLevelupAmount();
    }

    public void CheckLevelupAmount()
    {
        this.levelupUpgradeText.SetText(this.levelupUpgradeAddAmount.ToString());
    }

    public void OpenUpgradeMenuSettings()
    {
        // One call both opens and closes the menu. The menu and its background always share the
        // toggled state.
        this.upgradeSettingsOpen = !this.upgradeSettingsOpen;
        this.autoLevelUpgradeSettingsMenu.gameObject.SetActive(this.upgradeSettingsOpen);
        this.autoLevelUpgradeSettingsMenuBackground.gameObject.SetActive(this.upgradeSettingsOpen);
    }

    public void CheckAutoLevelSettingValues()
    {
        this.autoLevel_SpeedText.SetText(this.autoLevel_Speed.ToString());
        this.autoLevel_CarryText.SetText(this.autoLevel_Carry.ToString());
    }

    public void ChangeSpeedAutoLevelValue(int amount)
    {
        // The value wraps within 0–9 by snapping to the opposite end rather than by modulo. For
        // example, 9 + 1 becomes 0 and 0 - 1 becomes 9, but 8 + 5 = 13 also becomes 0.
        this.autoLevel_Speed += amount;
        if (this.autoLevel_Speed > 9) {
            this.autoLevel_Speed = 0;
        } else if (this.autoLevel_Speed < 0) {
            this.autoLevel_Speed = 9;
        }

        // Speed and carry are never both left at 0. If this change makes them both zero, carry is
        // forced to 1.
        if ((this.autoLevel_Speed == 0) && (this.autoLevel_Carry == 0)) {
            this.autoLevel_Carry = 1;
        }

        this.CheckAutoLevelSettingValues();
    }

    public void ChangeCarryAutoLevelValue(int amount)
    {
        // Uses the same 0–9 wrap as ChangeSpeedAutoLevelValue, with the roles swapped: if both
        // values end at zero, speed is forced to 1.
        this.autoLevel_Carry += amount;
        if (this.autoLevel_Carry > 9) {
            this.autoLevel_Carry = 0;
        } else if (this.autoLevel_Carry < 0) {
            this.autoLevel_Carry = 9;
        }

        if ((this.autoLevel_Carry == 0) && (this.autoLevel_Speed == 0)) {
            this.autoLevel_Speed = 1;
        }

        this.CheckAutoLevelSettingValues();
    }

    public void ToggleAutoLevel(LittleGuy guy)
    {
        guy.autoLevelEnabled = !guy.autoLevelEnabled;
        bool autoLevelEnabled = guy.autoLevelEnabled;
        // Sprite index 1 shows the enabled state and index 0 the disabled state. The cover object
        // is visible only while auto-level is on.
        this.autoLevelToggleCheckbox.sprite = this.focusButtonCheckBoxes[autoLevelEnabled ? 1 : 0];
        this.autoLevelToggledCover.gameObject.SetActive(autoLevelEnabled);
    }

    public void CheckAutoLevel(LittleGuy guy)
    {
        // Uses the same display logic as ToggleAutoLevel but does not flip the flag, so the UI can
        // be synced to a guy's current state.
        bool autoLevelEnabled = guy.autoLevelEnabled;
        this.autoLevelToggleCheckbox.sprite = this.focusButtonCheckBoxes[autoLevelEnabled ? 1 : 0];
        this.autoLevelToggledCover.gameObject.SetActive(autoLevelEnabled);
    }

    //TASK LIST
    public void OpenTaskListMenu()
    {
        this.jobTaskMenu.SetActive(!this.jobTaskMenu.activeSelf);
    }

    // Production Building Select
    public void ClearSelectedProductionBuildings()
    {
        // The selection list and the highlight tilemap are cleared together so the highlights keep
        // matching the list.
        this.selectProductionBuildings.Clear();
        this.multiSelectedProductionBuildingTilemap.ClearAllTiles();
    }

    public void SelectAllProductionBuildings(UnityEngine.MonoBehaviour type)
    {
        // Only the runtime type of the type argument matters. Each branch returns, so the first
        // matching type wins, and an unrecognised type leaves the list empty. The highlight
        // tilemap is not cleared here.
        this.selectProductionBuildings.Clear();
        this.buildingTypeSelected = type;
        if (type is JuiceBarrel)
        {
            foreach (JuiceBarrel juiceBarrel in this.allJuicebarrels)
            {
                this.selectProductionBuildings.Add(juiceBarrel);
                // Cell positions come from farmTilemap.WorldToCell but are painted on the
                // multi-select tilemap, so the two tilemaps must share a cell layout.
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(juiceBarrel.myRef.currentPos), this.highlightTile);
            }
            return;
        }
        if (type is CookingPot)
        {
            foreach (CookingPot cookingPot in this.allCookingpots)
            {
                this.selectProductionBuildings.Add(cookingPot);
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(cookingPot.myRef.currentPos), this.highlightTile);
            }
            return;
        }
        if (type is Oven)
        {
            foreach (Oven oven in this.allOvens)
            {
                this.selectProductionBuildings.Add(oven);
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(oven.myRef.currentPos), this.highlightTile);
            }
            return;
        }
        if (type is Windmill)
        {
            foreach (Windmill windmill in this.allWindmills)
            {
                this.selectProductionBuildings.Add(windmill);
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(windmill.myRef.currentPos), this.highlightTile);
            }
            return;
        }
        if (type is UsefulBarrel)
        {
            foreach (UsefulBarrel usefulBarrel in this.allUsefulBarrels)
            {
                this.selectProductionBuildings.Add(usefulBarrel);
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(usefulBarrel.myRef.currentPos), this.highlightTile);
            }
            return;
        }
        if (type is FermentationRock)
        {
            foreach (FermentationRock fermentationRock in this.allFermentationRocks)
            {
                this.selectProductionBuildings.Add(fermentationRock);
                this.multiSelectedProductionBuildingTilemap.SetTile(this.farmTilemap.WorldToCell(fermentationRock.myRef.currentPos), this.highlightTile);
            }
        }
    }

    public void SelectConnectedProductionBuildings(UnityEngine.Vector2Int baseTilePos, UnityEngine.MonoBehaviour type)
    {
        // Runs a breadth-first flood fill over four-way neighbours, using totalList as a queue
        // that is popped at the end of each iteration. Selections are added to whatever is already
        // selected.
        this.buildingTypeSelected = type;

        var totalList = new System.Collections.Generic.List<UnityEngine.Vector2Int>();
        var visited = new System.Collections.Generic.HashSet<UnityEngine.Vector2Int>();

        // The base tile is always queued, even when it holds no building or a different kind. Its
        // neighbours are therefore explored either way.
        totalList.Add(baseTilePos);
        UnityEngine.Vector2Int curFarmPos = totalList[0];

        // Check for building on base tile
        Manager.FarmTileData farmTileData = this.GetFarmTileAt(curFarmPos.x, curFarmPos.y);
        if (farmTileData != null && farmTileData.buildRef != null)
        {
            visited.Add(curFarmPos);
            this.SelectProductionBuildingOnThisTile((UnityEngine.Vector3Int)curFarmPos, farmTileData.buildRef.gameObject, type);
        }

        while (totalList.Count > 0)
        {
            curFarmPos = totalList[0];
            int x = curFarmPos.x, y = curFarmPos.y;

            var leftFarmPos = new UnityEngine.Vector2Int(x - 1, y);
            var rightFarmPos = new UnityEngine.Vector2Int(x + 1, y);
            var topFarmPos = new UnityEngine.Vector2Int(x, y + 1);
            var bottomFarmPos = new UnityEngine.Vector2Int(x, y - 1);

            // Any neighbour that holds a building is marked visited, so each building tile is
            // tested only once. Only tiles whose building matches the chosen kind are queued, so
            // the fill spreads through contiguous matching buildings only. For example, with
            // barrels at x = 0, 1, 2 and 4 and an oven at x = 3, filling from x = 0 selects three
            // barrels and never reaches x = 4.
            if (!visited.Contains(leftFarmPos))
            {
                Manager.FarmTileData leftTile = this.GetFarmTileAt(leftFarmPos.x, leftFarmPos.y);
                if (leftTile != null && leftTile.buildRef != null)
                {
                    visited.Add(leftFarmPos);
                    if (this.SelectProductionBuildingOnThisTile((UnityEngine.Vector3Int)leftFarmPos, leftTile.buildRef.gameObject, type))
                        totalList.Add(leftFarmPos);
                }
            }

            if (!visited.Contains(rightFarmPos))
            {
                Manager.FarmTileData rightTile = this.GetFarmTileAt(rightFarmPos.x, rightFarmPos.y);
                if (rightTile != null && rightTile.buildRef != null)
                {
                    visited.Add(rightFarmPos);
                    if (this.SelectProductionBuildingOnThisTile((UnityEngine.Vector3Int)rightFarmPos, rightTile.buildRef.gameObject, type))
                        totalList.Add(rightFarmPos);
                }
            }

            if (!visited.Contains(topFarmPos))
            {
                Manager.FarmTileData topTile = this.GetFarmTileAt(topFarmPos.x, topFarmPos.y);
                if (topTile != null && topTile.buildRef != null)
                {
                    visited.Add(topFarmPos);
                    if (this.SelectProductionBuildingOnThisTile((UnityEngine.Vector3Int)topFarmPos, topTile.buildRef.gameObject, type))
                        totalList.Add(topFarmPos);
                }
            }

            if (!visited.Contains(bottomFarmPos))
            {
                Manager.FarmTileData bottomTile = this.GetFarmTileAt(bottomFarmPos.x, bottomFarmPos.y);
                if (bottomTile != null && bottomTile.buildRef != null)
                {
                    visited.Add(bottomFarmPos);
                    if (this.SelectProductionBuildingOnThisTile((UnityEngine.Vector3Int)bottomFarmPos, bottomTile.buildRef.gameObject, type))
                        totalList.Add(bottomFarmPos);
                }
            }

            totalList.RemoveAt(0);
        }
    }

    public bool SelectProductionBuildingOnThisTile(UnityEngine.Vector3Int pos, UnityEngine.GameObject ob, UnityEngine.MonoBehaviour type)
    {
        // Returns true only when ob has a component of the same kind as type. In that case the
        // component is added to the selection and the tile is highlighted. A non-matching or
        // unrecognised kind returns false and changes nothing.
        if (type is JuiceBarrel)
        {
            JuiceBarrel item;
            if (ob.TryGetComponent<JuiceBarrel>(out item))
            {
                // The Contains guard keeps a building in the list only once even when it is
                // reached from more than one tile. Each tile is still highlighted.
                if (!this.selectProductionBuildings.Contains(item))
                    this.selectProductionBuildings.Add(item);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        else if (type is CookingPot)
        {
            CookingPot item2;
            if (ob.TryGetComponent<CookingPot>(out item2))
            {
                if (!this.selectProductionBuildings.Contains(item2))
                    this.selectProductionBuildings.Add(item2);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        else if (type is Oven)
        {
            Oven item3;
            if (ob.TryGetComponent<Oven>(out item3))
            {
                if (!this.selectProductionBuildings.Contains(item3))
                    this.selectProductionBuildings.Add(item3);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        else if (type is Windmill)
        {
            Windmill item4;
            if (ob.TryGetComponent<Windmill>(out item4))
            {
                if (!this.selectProductionBuildings.Contains(item4))
                    this.selectProductionBuildings.Add(item4);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        else if (type is UsefulBarrel)
        {
            UsefulBarrel item5;
            if (ob.TryGetComponent<UsefulBarrel>(out item5))
            {
                if (!this.selectProductionBuildings.Contains(item5))
                    this.selectProductionBuildings.Add(item5);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        else if (type is FermentationRock)
        {
            FermentationRock item6;
            if (ob.TryGetComponent<FermentationRock>(out item6))
            {
                if (!this.selectProductionBuildings.Contains(item6))
                    this.selectProductionBuildings.Add(item6);

                this.multiSelectedProductionBuildingTilemap.SetTile(pos, this.highlightTile);
                return true;
            }
        }
        return false;
    }

    public void EnableAutoSeederEditTopUI(AutoSeeder seeder, bool active)
    {
        this.autoseederEditingUI.SetActive(active);
        // The listener is set only when opening with a real seeder. RemoveAllListeners stops close
        // handlers piling up across repeated openings; it leaves listeners set in the inspector in
        // place.
        if (active && (seeder != null))
        {
            this.seederRef = seeder;
            this.autoSeederXUIButton.onClick.RemoveAllListeners();
            this.autoSeederXUIButton.onClick.AddListener((UnityEngine.Events.UnityAction)(() => {
                this.DisableAutoSeederEdit();
            }));
            this.StartFadeCanvas(true);
            return;
        }
        // Runs when closing, and also when active is true but seeder is null. In that second case
        // the UI object is shown while the canvas fade is started with false.
        this.StartFadeCanvas(false);
    }

    public void DisableAutoSeederEdit()
    {
        // The stored seeder is notified before the reference is dropped. The top UI is then hidden
        // through EnableAutoSeederEditTopUI, which leaves seederRef untouched when closing.
        if (this.seederRef != null) {
            this.seederRef.EditModeAutoSeeder();
        }

        this.seederRef = null;
        this.EnableAutoSeederEditTopUI(null, false);
    }

}

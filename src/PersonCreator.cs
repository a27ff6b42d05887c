/*
 * Runs a building that turns delivered gear and resource items into a new little guy. The player
 * cycles through recipe types whose required item the Manager lists as unlocked, then locks one
 * in. Locking in sets a resource cost that grows with the current number of guys and posts item
 * requests to the Manager; deliveries arrive through AddMaterial and fill a left (gear) slot and a
 * right (resource) slot. Each Update runs NonProductionHandler, which draws progress and starts a
 * timed build once both slots are full. ProductionHandler then spawns the guy on a claw, swings it
 * on a spring, and releases it after two seconds, returning the building to its unlocked state.
 * Unlocking or switching type returns held items to the world, either all at once or one every
 * 0.05 s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using static Manager;

public class PersonCreator : MonoBehaviour {

    [Space(30)]
    public List<LittleGuyRequirements> allTypesOfGuys = new List<LittleGuyRequirements>();
    /// <summary>
    /// The type fixed at lock-in and nulled on unlock or release; NonProductionHandler reads
    /// gearAmountRequired from it, so it must be set whenever lockedIn is true.
    /// </summary>
    public LittleGuyRequirements SelectedGuyType;
    [ReadOnly]
    public LittleGuyRequirements currentGuyType;

    [Space(10)]
    public GameObject littleGuyPrefab;

    [Space(10)]
    [ReadOnly] public bool producingLittleGuy;
    [ReadOnly] public float productionTime;
    [ReadOnly] public float produceTimer;
    [ReadOnly] public bool guyCreated;

    [Space(20)]
    [ReadOnly]
	public bool ejecting;
    [ReadOnly]
	public bool lockedIn;
    [ReadOnly]
	public bool hovered;
    [ReadOnly]
	public PersonCreator debugCurrentHover;
    [ReadOnly]
	public PersonCreator debugNextHover;

    /// <summary>
    /// Amounts set at lock-in and zeroed after EjectAllMaterials drops the held items.
    /// </summary>
    [ReadOnly]
	public int leftSideNeeded;
    [ReadOnly]
	public int rightSideNeeded;
	/// <summary>
	/// Overwritten by GetPersonCost on every lock-in; 5 only applies before the first one.
	/// </summary>
	private int requiredResourceAmount = 5;

	[ReadOnly] [SerializeField]
	private Manager.RequestedItem leftRequest;
    [ReadOnly] [SerializeField]
    private Manager.RequestedItem rightRequest;

	/// <summary>
	/// Indexes into allTypesOfGuys, rebuilt by CheckAvailableRecipes.
	/// </summary>
	[ReadOnly] [SerializeField] private List<int> availableRecipes = new List<int>();
	/// <summary>
	/// Index into allTypesOfGuys, not into availableRecipes.
	/// </summary>
	private int currentGuyIndex;

	[Space(30)]
	public Item gearItemRef;
	public Item resourceItemRef;
	public InventoryItem leftSideRequirement;
	public InventoryItem rightSideRequirement;

	[Space(20)]
	public Image leftSideDisplay;
	public Image rightSideDisplay;
	public GameObject leftCheckMark;
	public GameObject rightCheckMark;
	public TMP_Text leftProgressText;
	public TMP_Text rightProgressText;
	public TMP_Text rightProgressShadowText;
	public Image rightProgressImage;
	public Image leftProgressImage;
	public Translator carryTranslate;
	public Translator speedTranslate;
	public TMP_Text carryText;
	public TMP_Text speedText;
	public Image personDisplay;
	public GameObject ErrorObj;
	public Translator errorTranslator;

	/// <summary>
	/// Copies of slot contents queued for timed ejection by EjectMaterials.
	/// </summary>
	public InventoryItem eject_LeftSideRequirement;
	public InventoryItem eject_RightSideRequirement;

	public SpriteRenderer spriteRenderer;
	public Sprite baseSprite;
	public Sprite filledSprite;
	public Sprite outputSprite;

	public GameObject showUIParent;
	public GameObject requirementParent;
	public GameObject ejectButton;
	public GameObject nonLockedParent;

	public Transform guyClaw;
	public Transform clawHead;
	public Transform requirementSinHolder;
	public Image lockInButton;
	public Image lockInBackground;
	public BuildingRef myRef;
	private float dangleTimer;
	[ReadOnly] public Transform currentGuyRef;
	[ReadOnly] public LittleGuy currentGuyLittleGuyRef;
	/// <summary>
	/// Random phase, so several creators do not bob in step.
	/// </summary>
	private float sinHoverOffset;
	private float stopRotAdd;
	/// <summary>
	/// Method name used with InvokeRepeating, IsInvoking and CancelInvoke; it must match
	/// EjectMaterials exactly.
	/// </summary>
	private string ejectMaterials = "EjectMaterials";
	private Vector3 currentRot;
	/// <summary>
	/// Created the first time the claw phase runs and kept across productions.
	/// </summary>
	private SpringValue headSpring;

	public GameObject steamParticles;
	public GameObject mousePopupTutorial;
	public GameObject mousePop_PC;
	public GameObject mousePop_Mobile;
	private float mousePopupTimer;

	public GameObject popupStartProductionTutorial;
	private float popupStartProductionTimer;

	private Manager manager;

	[HideInInspector]
    public bool invertUI;
	public Vector3 ui_prodPopupPos;
	public Vector3 ui_prodPointPos;
    public Vector3 ui_prodPointScal;
    /// <summary>
    /// Default local position and scale for the mouse tutorial and its pointer; CheckUIPositioning
    /// flips their y when the building sits high.
    /// </summary>
    public Vector3 ui_mousePos;
	public Vector3 ui_mousePointPos;
    public Vector3 ui_mousePointScal;
	private bool uiMousePosSet;

	/// <summary>
	/// Cached in Awake; lockTransform gives the world position for the description popup.
	/// </summary>
	private Transform tTransform;
	private Transform lockTransform;

	/// <summary>
	/// lockInButton must be assigned before Awake runs.
	/// </summary>
	private void Awake() {
		tTransform = transform;
		lockTransform = lockInButton.transform;
	}

	/// <summary>
	/// Lists each recipe whose required item appears in the Manager's unlocked items. IndexOf
	/// returns the first match, so a recipe listed twice always maps to its first index.
	/// </summary>
	public void CheckAvailableRecipes() {
		availableRecipes.Clear();
		Manager mana = Manager.instance;
		foreach (LittleGuyRequirements guy in allTypesOfGuys) {
			if (mana.allUnlockedItems.Contains(guy.itemTypeRequired)) {
				availableRecipes.Add(allTypesOfGuys.IndexOf(guy));
			}
		}
	}

	/// <summary>
	/// Shows the first recipe by default, caches the building reference, picks a bob phase, and
	/// places popups for this height.
	/// </summary>
	void Start() {
		if (allTypesOfGuys.Count > 0) {
			currentGuyIndex = 0;
			currentGuyType = allTypesOfGuys[0];
		}
		DisplayGuyInfo();

		if (myRef == null) {
			myRef = GetComponent<BuildingRef>();
		}
		sinHoverOffset = UnityEngine.Random.Range(-10f,10f);
		CheckAvailableRecipes();
		invertUI = CheckUIPositioning();
	}

	/// <summary>
	/// Prefers the singleton and falls back to a scene search; runs every frame so a late Manager
	/// is still found.
	/// </summary>
	private void ManagerNullCheck() {
        if (manager == null) {
			Manager mana = Manager.instance;
			manager = mana != null ? mana : FindAnyObjectByType<Manager>();
		}
    }

	void Update() {
		float delta = Time.deltaTime;

		ManagerNullCheck();

		// Production and idle handling are exclusive for each frame.
		if (producingLittleGuy) {
			ProductionHandler(delta);
		} else {
			NonProductionHandler();
		}
	}

	/// <summary>
	/// Until guyCreated is true, this advances the build timer. After that, it moves the claw and
	/// drops the guy.
	/// </summary>
	private void ProductionHandler(float delta) {
		if (!guyCreated) {
			produceTimer += delta;

			// Hides every interaction control while building, so it cannot be unlocked or ejected
			// mid-build.
			if (nonLockedParent.activeSelf) {
                nonLockedParent.SetActive(false);
            }
			if (ejectButton.activeSelf) {
                ejectButton.SetActive(false);
            }
			if (requirementParent.activeSelf) {
                requirementParent.SetActive(false);
            }
			GameObject lockObj = lockInButton.gameObject;
			GameObject lockBGObj = lockInBackground.gameObject;
			if (lockObj.activeSelf) {
				lockObj.SetActive(false);
			}
			if (lockBGObj.activeSelf) {
				lockBGObj.SetActive(false);
			}

			// productionTime comes from SelectedGuyType.timeToProduce at the moment both slots
			// filled.
			if (produceTimer >= productionTime) {
                if (!steamParticles.activeSelf) {
                    steamParticles.SetActive(true);
                }

				if (Manager.audioManagerSet) {
					AudioManager man = Manager.audioManager;
					man.PlayAudio_SoundEffect(man.personCreator_Finish, 0.5f, "creator_Finish");
					man.PlayAudio_SoundEffect(man.personCreator_Steam, 1.65f, "creator_Steam");
				}

				// Resets the claw to its start point before the guy is attached.
				guyClaw.localPosition = new Vector3(0f, 1.1875f, 0f);
                
				// Spawns 0.15 units above the building's origin.
				GameObject guyObj = GameObject.Instantiate(littleGuyPrefab, tTransform.position + (new Vector3(0f,0.15f,0f)), Quaternion.identity);
				LittleGuy guy = guyObj.GetComponent<LittleGuy>();

                // Keeps the guy passive while it hangs from the claw; it is cleared on release.
                guy.pauseAbilityToThink = true;

                currentGuyRef = guy.transform;
                currentGuyLittleGuyRef = guy;
				// Parenting to clawHead makes the guy follow the claw's movement and swing.
				guyObj.transform.parent = clawHead;
				// The five flags are read by position from the Manager's current button settings.
				bool[] buttonCheck = manager.LGH_CheckButtonStuff(GuyType.Undefined);
                guy.focus_Carry = buttonCheck[0];
                guy.focus_Harvest = buttonCheck[1];
                guy.focus_Plant = buttonCheck[2];
                guy.focus_Water = buttonCheck[3];
                guy.enable_Fishing = buttonCheck[4];

				// The guy is added before AddLittleGuySlot, so Count - 1 is its own slot index;
				// the achievement stat receives the new total.
				manager.littleGuys.Add(guy);
				Journal.UpAchievementStat(AchievementStat.fellas, manager.littleGuys.Count, true);

				guy.playerSetName = guy.GetRandomName();

                guy.SetLittleGuyType(currentGuyType.littleGuyType, currentGuyType);
				manager.AddLittleGuySlot(guy,manager.littleGuys.Count - 1);

				// Masks the guy and its child sprite so they only show inside the machine's mask
				// while held.
				guy.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

				SpriteRenderer childSprite = currentGuyRef.GetComponentInChildren<SpriteRenderer>();
				childSprite.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
				childSprite.sortingOrder = -1;

				guy.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingLayerName = "Hovering";

				myRef.isProducing = false;
				produceTimer = 0f;
				// Setting guyCreated moves the next frame into the claw phase; the timer reset
				// readies the next build.
				guyCreated = true;
				spriteRenderer.sprite = outputSprite;
				stopRotAdd = -10f;

				// Balances the increment made in LockIn.
				manager.currentGuysInProduction--;

				// Recalculated after SetLittleGuyType, so they use the new type's values.
				guy.WalkSpeedBaseCheck();
				guy.RecalcFishingExpTarget();
				guy.RecalcLevelupTargetExp();
            }
        } else {
			// Moves the claw left at 0.75 units per second; from x = 0 to -1.0625 this takes about
			// 1.42 s.
			float speed = 0.75f;
			Vector3 end = new Vector3(-1.0625f, 1.1875f, 0f);
			Vector3 start = guyClaw.localPosition;

			Vector3 moveTowards = Vector3.MoveTowards(start, end, speed * delta);
			guyClaw.localPosition = moveTowards;

			// xDiff is negative while the claw travels left and zero once it has arrived.
			float xDiff = moveTowards.x - start.x;
			if (xDiff == 0 && stopRotAdd < 0f) {
				stopRotAdd += delta * 18f;
			}

			float stiffness = 85f;
			float damping = 4.75f;
			float multi = 1.15f;

			// Converts claw motion into a push on the head spring. At 60 fps a step is 0.0125,
			// giving 0.0125 × 5250 × 1.15 ≈ 75.5.
			float addedNum = (-xDiff) * 5250 * multi;

			if (headSpring == null) {
                SpringValue initV = new SpringValue();
				initV.stiffness = stiffness;
				initV.damping = damping;
				headSpring = initV;
            }

			// Steps the spring with a fixed 0.02 step; its currentValue is then used as the head's
			// z angle in degrees.
			SpringCalculation(headSpring, addedNum, 0.02f);
			Quaternion headRot = Quaternion.AngleAxis(headSpring.currentValue, Vector3.forward);
			clawHead.localRotation = headRot;

			// Exact equality works because MoveTowards returns the target itself once it is within
			// reach.
			if (guyClaw.localPosition == end) {
				dangleTimer += delta;
				// After two seconds at the end point the guy is released: unparented, allowed to
				// think, unmasked and moved back to the Default sorting layer.
				if (dangleTimer >= 2f) {
					currentGuyRef.parent = null;
					currentGuyLittleGuyRef.pauseAbilityToThink = false;

					ManagerNullCheck();
					// The guy starts with the Manager's default auto-level setting.
					currentGuyLittleGuyRef.autoLevelEnabled = manager.autoLevelDefault;

					SpriteRenderer guySprite = currentGuyRef.GetComponent<SpriteRenderer>();
					guySprite.maskInteraction = SpriteMaskInteraction.None;

					SpriteRenderer childSprite = currentGuyRef.GetComponentInChildren<SpriteRenderer>();
					childSprite.maskInteraction = SpriteMaskInteraction.None;
					childSprite.sortingOrder = 1;

					currentGuyRef.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingLayerName = "Default";
					guySprite.sortingOrder = 0;
					
					currentGuyRef = null;
					currentGuyLittleGuyRef = null;
					// Returns to the idle, unlocked state; the player must pick and lock in a type
					// again.
					producingLittleGuy = false;

					guyCreated = false;
					lockedIn = false;
					SelectedGuyType = null;
					spriteRenderer.sprite = baseSprite;
					dangleTimer = 0f;

					// Redraws the lock button with the unlocked sprite.
					CheckLockedIn();
					guyClaw.localPosition = new Vector3(0f, 1.1875f, 0f);
					steamParticles.SetActive(false);

					// Restores the lock button, which was hidden during the build, with its
					// lock-in hover text.
					GameObject buttonObj = lockInButton.gameObject;
					ButtonHover buttonHover = buttonObj.GetComponent<ButtonHover>();
					buttonHover.hoverText = Text_LockIn();
					if (!buttonObj.activeSelf) {
						buttonObj.SetActive(true);
					}

					GameObject lockBGObj = lockInBackground.gameObject;
					if (!lockBGObj.activeSelf) {
						lockBGObj.SetActive(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs whenever nothing is being built. It keeps the panels in sync with hover and lock state,
	/// tracks progress, starts production, and shows tutorials.
	/// </summary>
	private void NonProductionHandler() {
		if (SelectedGuyType != null && requirementParent.activeSelf == false) {
			requirementParent.SetActive(true);
		}

		if (!lockedIn) {
			if (hovered) {
				// With no resources held there is nothing to eject, so the eject button is hidden.
				if (rightSideRequirement.amountInStack == 0) {
					if (ejectButton.activeSelf) {
						ejectButton.SetActive(false);
					}
				} else if (ejectButton.activeSelf) {
					ejectButton.SetActive(true);
				}
			}
		}

		// The type picker (nonLockedParent) is only shown while hovered and unlocked.
		if (hovered) {
			if (lockedIn) {
				if (nonLockedParent.activeSelf) {
					nonLockedParent.SetActive(false);
				}
			} else {
				if (!nonLockedParent.activeSelf) {
                    nonLockedParent.SetActive(true);
                }
			}
		}

		string rightText;
		if (lockedIn) {
			// For example, 3 of 7 resources reads "3/7" and fills the right bar to about 0.43.
			rightText = rightSideRequirement.amountInStack.ToString() + "/" + requiredResourceAmount.ToString();
			if (rightProgressText.text != rightText) {
				rightProgressText.SetText(rightText);
				rightProgressShadowText.SetText(rightText);
			}

			float leftFill = (float) leftSideRequirement.amountInStack / (float) SelectedGuyType.gearAmountRequired;
			float rightFill = (float) rightSideRequirement.amountInStack / (float) requiredResourceAmount;

			if (leftProgressImage.fillAmount != leftFill) {
				leftProgressImage.fillAmount = leftFill;
			}
			if (rightProgressImage.fillAmount != rightFill) {
				rightProgressImage.fillAmount = rightFill;
			}

			bool leftDone = false;
			bool rightDone = false;

			// The gear side counts as done once the stack reaches the selected type's
			// gearAmountRequired.
			if (leftSideRequirement.amountInStack >= SelectedGuyType.gearAmountRequired) {
				leftDone = true;
				if (!leftCheckMark.activeSelf) {
					leftCheckMark.SetActive(true);
				}
			} else {
				if (leftCheckMark.activeSelf) {
					leftCheckMark.SetActive(false);
				}
			}

			// When the right side is full, its counter and shadow text are swapped for a check
			// mark.
			if (rightSideRequirement.amountInStack >= requiredResourceAmount)	{
                rightDone = true;

				GameObject rText = rightProgressText.gameObject;
                if (rText.activeSelf) {
                    rText.SetActive(false);
					rightProgressShadowText.gameObject.SetActive(false);
                }

                if (!rightCheckMark.activeSelf) {
                    rightCheckMark.SetActive(true);
                }
            } else {
				GameObject rText = rightProgressText.gameObject;
                if (!rText.activeSelf) {
                    rText.SetActive(true);
					rightProgressShadowText.gameObject.SetActive(true);
                }

                if (rightCheckMark.activeSelf) {
                    rightCheckMark.SetActive(false);
                }
            }

			// Both slots full: production starts and the held items are used up. lockedIn stays
			// true until the guy is released.
			if (leftDone && rightDone) {
				spriteRenderer.sprite = filledSprite;
                productionTime = SelectedGuyType.timeToProduce;
                producingLittleGuy = true;
                myRef.StartProduction();
				
				leftSideRequirement.amountInStack = 0;
                rightSideRequirement.amountInStack = 0;
				CheckForMissing();
			}
		} else {
			if (rightCheckMark.activeSelf) {
				rightCheckMark.SetActive(false);
			}
	        if (leftCheckMark.activeSelf) {
	            leftCheckMark.SetActive(false);
	        }

			// Called every idle, unlocked frame; it does nothing once no requests are flagged and
			// both slots are empty.
			EjectAllMaterials();
		}

		// Bobs the requirement display by ±1 unit with a 2π-second period.
		float stopRot = (float) Math.Sin(Time.time - sinHoverOffset);
		requirementSinHolder.localPosition = new Vector3(0f,stopRot,0f);

		// Show mouse tutorial
		if (!Manager.interactedWithFellaCreator) {
			if (!mousePopupTutorial.activeSelf) {
				mousePopupTimer += Time.deltaTime;
				if (mousePopupTimer >= 5f) {
					mousePopupTimer = 0f;
					mousePopupTutorial.SetActive(true);
					mousePop_PC.SetActive(true);
					mousePop_Mobile.SetActive(false);
				}
			}
		}
		// Show production tutorial
		if (!Manager.startedProductionOfFellaCreator) {
			if (!popupStartProductionTutorial.activeSelf) {
				popupStartProductionTimer += Time.deltaTime;
				if (popupStartProductionTimer > 1.5f) {
					popupStartProductionTimer = 0f;
					popupStartProductionTutorial.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// At world height 12 or more, the popups are mirrored below the building (y flipped or moved
	/// down) and true is returned. Otherwise the defaults are restored and false is returned.
	/// </summary>
	public bool CheckUIPositioning() {
		Transform errorTransform = ErrorObj.transform;
		Transform producePopup = showUIParent.transform;
		Transform mousePopup = mousePopupTutorial.transform;
		Transform mousePointTransform = mousePopup.GetChild(0);

		if (tTransform.position.y >= 12f) {
			Vector3 addMouse_pos = ui_mousePos;
			addMouse_pos.y *= -1;
			mousePopup.localPosition = addMouse_pos;

			Vector3 addPointer_pos = ui_mousePointPos;
			addPointer_pos.y *= -1;
			mousePointTransform.localPosition = addPointer_pos;

			Vector3 addPointer_scal = ui_mousePointScal;
			addPointer_scal.y *= -1;
			mousePointTransform.localScale = addPointer_scal;

			Vector3 error_pos = errorTransform.localPosition;
			error_pos.y = -23f;
			errorTransform.localPosition = error_pos;

			Vector3 produce_pos = producePopup.localPosition;
			produce_pos.y = -72.5f;
			producePopup.localPosition = produce_pos;

			return true;
		}
		Vector3 defMouse_pos = ui_mousePos;
		mousePopup.localPosition = defMouse_pos;

		Vector3 defPointer_pos = ui_mousePointPos;
		mousePointTransform.localPosition = defPointer_pos;

		Vector3 defPointer_scal = ui_mousePointScal;
		mousePointTransform.localScale = defPointer_scal;

		Vector3 defError_pos = errorTransform.localPosition;
		defError_pos.y = 17.5f;
		errorTransform.localPosition = defError_pos;

		Vector3 defProduce_pos = producePopup.localPosition;
		defProduce_pos.y = 0f;
		producePopup.localPosition = defProduce_pos;

		return false;
	}

	/// <summary>
	/// Moves through the unlocked recipes by addAmount. Any overshoot wraps to the first and any
	/// undershoot to the last. For example, with available [0,2,3] and current 3, +1 gives position
	/// 3, which wraps to position 0, giving recipe 0. If the current recipe is not available,
	/// position 0 is used as the start.
	/// </summary>
	public void SelectNextGuy(int addAmount) {
		if (lockedIn) {
            return;
        }

		CheckAvailableRecipes();
		int totalAvailable = availableRecipes.Count;

		if (totalAvailable == 0) {
            return;
		}

		int currentIndex = availableRecipes.IndexOf(currentGuyIndex);

		if (currentIndex == -1) {
			currentIndex = 0; // to push it to an ::if (i+1) != -1:: state
		}
		
		int newIndex = currentIndex + addAmount;
		if (newIndex >= totalAvailable) {
			newIndex = 0;
		} else if (newIndex < 0) {
			newIndex = totalAvailable - 1;
		}

		currentGuyIndex = availableRecipes[newIndex];
		currentGuyType = allTypesOfGuys[currentGuyIndex];

		DisplayGuyInfo();
	}

	public void DisplayGuyInfo() {
		// The gear icon is refreshed only while the left slot has an item, and the UI sprite is
		// preferred when set.
		if (leftSideRequirement.itemRef != null) {
			Sprite gearSprite = gearItemRef.displaySpriteUI != null ? gearItemRef.displaySpriteUI : gearItemRef.displaySprite;
			
			leftSideDisplay.sprite = gearSprite;
			leftProgressImage.sprite = gearSprite;
		}

		if (currentGuyType.itemTypeRequired != null) {
			Item itemReq = currentGuyType.itemTypeRequired;
			Sprite resourceSprite = itemReq.displaySpriteUI != null ? itemReq.displaySpriteUI : itemReq.displaySprite;
			
			rightSideDisplay.sprite = resourceSprite;
			rightProgressImage.sprite = resourceSprite;

			LittleGuyRequirements curGuyType = currentGuyType;
			personDisplay.color = curGuyType.littleGuyColor;
			
			int carryNumInt = curGuyType.carryAmount;
			// Speed is shown ×10, so a walkSpeed of 0.5 reads 5.
			float walkSpeedInt = curGuyType.walkSpeed * 10;
			
			carryText.SetText(": " + carryNumInt);
			speedText.SetText(": " + walkSpeedInt);
			carryTranslate.appendedString = " " + carryNumInt;
			speedTranslate.appendedString = " " + walkSpeedInt;
			carryTranslate.ReloadKey();
			speedTranslate.ReloadKey();
		}
	}

	/// <summary>
	/// Toggles hovered and both panels without telling the Manager; used for this creator and to
	/// close others.
	/// </summary>
	private void EnableUINoNotif() {
		bool enable = !hovered;
		hovered = enable;

		if (showUIParent.activeSelf != enable) {
            showUIParent.SetActive(enable);
        }

		if (requirementParent.activeSelf != enable) {
            requirementParent.SetActive(enable);
        }
	}

	/// <summary>
	/// Toggles this creator's panel, closes any other open creator, then reports the new state to
	/// the Manager.
	/// </summary>
	public void HoverCheck() {
		EnableUINoNotif();
		DisableAllOtherSameUIs();

		manager.ProductionBuildingMenuOpen(this, hovered);
	}

	private void DisableAllOtherSameUIs() {
		List<PersonCreator> allCreators = manager.allPersonCreators;

		bool enableMouse = false;
		// Once the player has interacted, an open mouse hint is hidden here and on every other
		// creator.
		if (Manager.interactedWithFellaCreator && mousePopupTutorial.activeSelf) {
			enableMouse = true;
			mousePopupTutorial.SetActive(false);
		}

		foreach (PersonCreator per in allCreators) {
			if (per != this) {
				if (per.hovered) {
					per.EnableUINoNotif();
				}
				if (enableMouse) {
					GameObject perMouse = per.mousePopupTutorial;
					if (perMouse.activeSelf) {
						perMouse.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows or clears the missing-item error. A side counts as missing only while its request
	/// exists with a positive amountRequested; with no request, that side is never reported.
	/// </summary>
	public void CheckForMissing(InventoryItem gear = null, InventoryItem rightItem = null) {
		try {
			// Gear check
			bool gearFound = false;
			int gear_leftOver = leftSideNeeded - leftSideRequirement.amountInStack;
			int gear_checkSubRequest = leftRequest != null ? leftRequest.amountRequested : 0;
			
			// With a live request, the outstanding requested amount is checked instead of the slot
			// shortfall.
			int gear_finalCheck = leftRequest != null ? gear_checkSubRequest : gear_leftOver; 

			if (gear == null) {
				gear = manager.inventory.Find(x => x.itemRef == gearItemRef);
			}
			if (gear != null && gear_finalCheck == 0) {
				gearFound = true;
			} else if (gear_checkSubRequest <= 0) {
				gearFound = true;
			}

			// Right side check--

			bool rightItemFound = false;
			int resourceReq = rightSideNeeded;
			int right_leftOver = resourceReq - rightSideRequirement.amountInStack;
			int right_checkSubRequest = rightRequest != null ? rightRequest.amountRequested : 0;

			int right_finalCheck = rightRequest != null ? right_checkSubRequest : right_leftOver;
			
			if (rightItem == null) {
				manager.inventorySlotFinder.TryGetValue(rightSideRequirement.itemRef, out InventoryInternalTracker resFind);

				rightItem = resFind != null ? resFind.inventorySlotRef : null;
			}
			if (rightItem != null && right_finalCheck == 0) {
				rightItemFound = true;
			} else if (right_checkSubRequest <= 0) {
				rightItemFound = true;
			}

			if (!gearFound || !rightItemFound) {
				// When both sides are missing, the message names the gear and appends a translated
				// line for the resource; otherwise only the missing item is named.
				if (!gearFound && !rightItemFound) {
					LanguageHandler lang = LanguageHandler.Instance != null ? LanguageHandler.Instance : FindAnyObjectByType<LanguageHandler>();

					string langKey = "ui.personcreator.missingitem";
					
					errorTranslator.storeBaseKey = langKey;
					errorTranslator.partTwoKey = manager.ReturnItemBaseName(gearItemRef);
					errorTranslator.appendedString = "<br>" + lang.GetTranslation(langKey) + lang.GetTranslation(manager.ReturnItemBaseName(rightSideRequirement.itemRef));
					errorTranslator.ReloadKey();
				} else {
					string langKey = "ui.personcreator.missingitem";
					if (!gearFound) { // error for gear
						errorTranslator.storeBaseKey = langKey;
						errorTranslator.partTwoKey = manager.ReturnItemBaseName(gearItemRef);
						errorTranslator.appendedString = "";
						errorTranslator.ReloadKey();
					} else { // else error for right side req
						errorTranslator.storeBaseKey = langKey;
						errorTranslator.partTwoKey = manager.ReturnItemBaseName(rightSideRequirement.itemRef);
						errorTranslator.appendedString = "";
						errorTranslator.ReloadKey();
					}
				}
				
				if (!ErrorObj.activeSelf) {
					ErrorObj.SetActive(true);
				}
			} else {
				// No item is missing: the translator keys are cleared and the error is hidden.
				errorTranslator.storeBaseKey = "";
				errorTranslator.partTwoKey = "";
				errorTranslator.appendedString = "";
				errorTranslator.ReloadKey();

				if (ErrorObj.activeSelf) {
					ErrorObj.SetActive(false);
				}
			}
		} catch (Exception e) {
			var st = new System.Diagnostics.StackTrace (e, true);
			int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
			Debug.LogError("CheckForMissing() : Error, (source:" + line + ") " + e.Message);
		}
	}

	/// <summary>
	/// Toggles the lock. Locking fixes the type, prices it, and posts requests for both slots.
	/// Unlocking drops held items and releases the production count.
	/// </summary>
	public void LockIn() {
		lockedIn = !lockedIn;
		CheckLockedIn();

		if (lockedIn) {
			if (!Manager.startedProductionOfFellaCreator) {
				Manager.startedProductionOfFellaCreator = true;
			}

			// HoverCheck toggles the panel, so locking in also closes the menu.
			HoverCheck();
			manager.currentGuysInProduction++;

			ButtonHover buttonHov = lockInButton.gameObject.GetComponent<ButtonHover>();
            if (buttonHov != null) {
				buttonHov.hoverText = Text_EjectMaterials();
                manager.DP_ForceSide(Manager.DPForceSide.Bottom);
				manager.dp_currentDescription = buttonHov.hoverText;
				manager.dp_descriptionPopupActive = true;
				manager.dp_InWorldPos = lockTransform.position;
				manager.dp_set = false;
            }

			SelectedGuyType = currentGuyType;

			resourceItemRef = SelectedGuyType.itemTypeRequired;
			// If the right slot holds a different resource, it is queued for ejection before the
			// slot is retargeted.
			if (rightSideRequirement.itemRef != resourceItemRef) {
                Eject();
			}
			
			int resAmt = SelectedGuyType.resourceQuantityRequired;
			int guyCount = manager.littleGuys.Count;

			// The cost uses the guy count at the moment of locking.
			requiredResourceAmount = GetPersonCost(guyCount, resAmt);
			manager.RequestItemAtBuilding(resourceItemRef, myRef, out RequestedItem resRequest, requiredResourceAmount);
			
			rightSideRequirement.itemRef = resourceItemRef;
			rightRequest = resRequest;
			rightSideNeeded = requiredResourceAmount;

			int gearAmt = SelectedGuyType.gearAmountRequired;
			manager.RequestItemAtBuilding(gearItemRef, myRef, out RequestedItem gearRequest, gearAmt);
			
			leftSideRequirement.itemRef = gearItemRef;
			leftRequest = gearRequest;
			leftSideNeeded = gearAmt;

			// Hides the start-production hint on every creator once any one of them locks in.
			if (popupStartProductionTutorial.activeSelf) {
                List<PersonCreator> creators = manager.allPersonCreators;
                if (creators != null) {
                    foreach (PersonCreator per in creators)
                    {
                        per.popupStartProductionTutorial.SetActive(false);
                    }
                }

                popupStartProductionTutorial.SetActive(false);
            }

			// Marks that requests were posted, so EjectAllMaterials removes them.
			addedItems = true;
		} else {
			GameObject leftTextObj = leftProgressText.gameObject;
			if (leftTextObj.activeSelf) {
				leftTextObj.SetActive(false);
			}
			if (leftCheckMark.activeSelf) {
                leftCheckMark.SetActive(false);
			}

			GameObject rightTextObj = rightProgressText.gameObject;
			if (rightTextObj.activeSelf) {
				rightTextObj.SetActive(false);
				rightProgressShadowText.gameObject.SetActive(false);
			}
			if (rightCheckMark.activeSelf) {
				rightCheckMark.SetActive(false);
			}

			ButtonHover buttonHov = lockInButton.gameObject.GetComponent<ButtonHover>();
            if (buttonHov != null) {
				buttonHov.hoverText = Text_LockIn();
                manager.DP_ForceSide(Manager.DPForceSide.Bottom);
				manager.dp_currentDescription = buttonHov.hoverText;
				manager.dp_descriptionPopupActive = true;
				manager.dp_InWorldPos = lockTransform.position;
				manager.dp_set = false;
            }

			// Drops anything delivered so far before SelectedGuyType is cleared.
			EjectAllMaterials();
			
			SelectedGuyType = null;
			manager.currentGuysInProduction--;
		}
	}

	/// <summary>
	/// Scales the base cost with the number of guys. With count 5 and base 10: 10 + 13.33 + 1.08⁵
	/// (1.47) + 1.5·sin(3.5) (−0.53) = 24.28, rounded up to 25. A count of 0 or 1 returns the base
	/// unchanged.
	/// </summary>
	private int GetPersonCost(int count, int baseCost) {
		if (count <= 1) {
			return baseCost;
		}

		float divBase = (baseCost / 3f) * (count - 1);
		float powCount = Mathf.Pow(1.08f, count);
		float sinCount = Mathf.Sin(count * 0.7f) * 1.5f;

		float sum = baseCost + divBase + powCount + sinCount;
		return Mathf.CeilToInt(sum);
	}

	private string Text_LockIn() {
		return "Lock In";
	}

	private string Text_EjectMaterials() {
		return "Eject Materials";
	}

	private void CheckLockedIn() {
		// Index 0 is the unlocked sprite and 1 the locked one, so the array needs at least two
		// entries.
		lockInButton.sprite = manager.focusButtonCheckBoxes[Convert.ToInt32(lockedIn)];
	}

	/// <summary>
	/// Moves the right slot's contents into the eject queue and empties the slot. It starts the
	/// 0.05 s drip only if one is not already running.
	/// </summary>
	public void Eject() {
		eject_RightSideRequirement = new InventoryItem {
			itemRef = rightSideRequirement.itemRef,
			amountInStack = rightSideRequirement.amountInStack
		};
		rightSideRequirement.itemRef = null;
		rightSideRequirement.amountInStack = 0;

		if (!IsInvoking(ejectMaterials)) {
			ejecting = true;
			InvokeRepeating(ejectMaterials, 0, 0.05f);
		}
	}

	/// <summary>
	/// Drops every held item at once, removes this building's request from the Manager, then clears
	/// needs and requests and refreshes the error.
	/// </summary>
	public void EjectAllMaterials() {
		if (addedItems) {
			// Find returns the first match, so one request entry is removed per call.
			RequestedItem exists = manager.itemsRequested.Find(x => x.buildingWhoRequested == myRef);
			if (exists != null) {
				manager.itemsRequested.Remove(exists);
			}
			addedItems = false;
		}

		// Each flag is true when its slot has an item and a positive stack.
		bool leftIsNull = leftSideRequirement.itemRef != null && leftSideRequirement.amountInStack > 0;
		bool rightIsNull = rightSideRequirement.itemRef != null && rightSideRequirement.amountInStack > 0;

		if (leftIsNull | rightIsNull) {
			if (leftIsNull) {
				int leftAmount = leftSideRequirement.amountInStack;

				for (int i = 0; i < leftAmount; i++) {
					manager.SpawnItemWithBounce(0f, tTransform.position, UnityEngine.Random.Range(0.15f, 0.25f),null,leftSideRequirement.itemRef);
					leftSideRequirement.amountInStack -= 1;
				}
			}
			if (rightIsNull) {
				int rightAmount = rightSideRequirement.amountInStack;

				for (int i = 0; i < rightAmount; i++) {
					manager.SpawnItemWithBounce(0f, tTransform.position, UnityEngine.Random.Range(0.15f, 0.25f),null,rightSideRequirement.itemRef);
					rightSideRequirement.amountInStack -= 1;
				}
			}

			Debug.Log("EjectAllMaterials() : Ejected Materials");

			rightSideNeeded = 0;
			leftSideNeeded = 0;
			rightRequest = null;
			leftRequest = null;

			CheckForMissing();
		}
	}

	// Spits out a singular item from the requirements list per 0.05 of a second invoke.
	private void EjectMaterials() {
		if (eject_LeftSideRequirement.amountInStack > 0
			&& eject_LeftSideRequirement.itemRef != null) {
			manager.SpawnItemWithBounce(0f, tTransform.position, UnityEngine.Random.Range(0.15f, 0.25f),null,eject_LeftSideRequirement.itemRef);
            eject_LeftSideRequirement.amountInStack -= 1;

			if (eject_LeftSideRequirement.amountInStack <= 0) {
				eject_LeftSideRequirement.itemRef = null;
				
			}
		} else if (eject_RightSideRequirement.amountInStack > 0
			&& eject_RightSideRequirement.itemRef != null) {
			manager.SpawnItemWithBounce(0f, tTransform.position, UnityEngine.Random.Range(0.15f, 0.25f),null,eject_RightSideRequirement.itemRef);
            eject_RightSideRequirement.amountInStack -= 1;
			
			if (eject_RightSideRequirement.amountInStack <= 0) {
				eject_RightSideRequirement.itemRef = null;
			}
		} else {
			ejecting = false;
			CancelInvoke(ejectMaterials);
		}
	}

	/// <summary>
	/// Adds each carried item to the slot whose item type matches it, one unit per item. An item
	/// matching neither slot is bounced back into the world with a warning.
	/// </summary>
	public void AddMaterial(List<LittleGuy.ItemHeld> itemList) {

		int itemListCount = itemList.Count;
		
		for (int i = 0; i < itemListCount; i++) {
			Item targetItemType = itemList[i].item;
			
			if (targetItemType != null) {
				if (targetItemType == leftSideRequirement.itemRef) {
					leftSideRequirement.amountInStack += 1;
					if (i+1 >= itemListCount) {
						return;
					}
				} else if (targetItemType == rightSideRequirement.itemRef) {
					rightSideRequirement.amountInStack += 1;
					if (i+1 >= itemListCount) {
						return;
					}
				} else {
					manager.SpawnItemWithBounce(0f, tTransform.position, UnityEngine.Random.Range(0.15f, 0.25f),null,targetItemType);
					// The warning reads itemName from both slots, so both slots need an itemRef
					// here.
					Debug.LogWarning("AddMaterial()  :  Neither of the requirements match the type of item being added: [ATTEMPTING TO ADD: " + targetItemType.itemName + " || left = " + leftSideRequirement.itemRef.itemName + ", right = " + rightSideRequirement.itemRef.itemName + "] ");
				}
			}
		}

		CheckForMissing();
	}

	/// <summary>
	/// Closes the panel through the usual toggle, then forwards an interaction to the building
	/// reference.
	/// </summary>
	public void ForceCloseUI() {
		HoverCheck();
		myRef.Interact();
	}

	/// <summary>
	/// Set in LockIn and cleared by EjectAllMaterials after it removes the request.
	/// </summary>
	private bool addedItems;
}

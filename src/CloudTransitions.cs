/*
 * Runs a cloud-wipe transition between menu and gameplay with one Animator state, SaveSelectSlide,
 * started from its beginning or its end according to currentDirection. Call1 or Call2, whichever
 * matches the direction, runs CloseMainMenu. That method freezes the animator and either saves and
 * returns to the menu or loads the current save slot, resuming the animation when the work
 * finishes. TurnOffAnimator counts its calls; on the second call it either switches to the
 * reverse, return-to-menu settings or destroys the whole hierarchy. SetMiddleSectionOfTransition
 * sets direction, return mode, middle sprite and text before a run.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CloudTransitions : MonoBehaviour
{
    public RectTransform overlayCanvas;
    public RectTransform mainMenu;
    public Animator anim;
    public Image middleImage;
    public Image shadowImage;
    public TMP_Text middleText;
    public static CloudTransitions instance;
    [SerializeField] private Sprite mainMenuToGameSprite;
    public string[] randomSentences;
    public bool comingBack;
    [ReadOnly] public Vector3 middleMainMenuPos;
    [ReadOnly] public Vector3 mainMenuPosAdjustment;
    /// <summary>
    /// Counts TurnOffAnimator calls within a run; the second call acts and resets the count to 0.
    /// </summary>
    private int calledClose;
    private Manager manager;
    public GraphicRaycaster raycaster;
    private Task loadTask;
    /// <summary>
    /// A value of 1 plays the slide from its start, and any other value plays it from its end. The
    /// value is also written to the Animator's Direction float.
    /// </summary>
    private int currentDirection = 1;
    public ETransitionNMenu menuTransitionState;
    public bool touchingMiddle;
    public bool shadowTransitionIsOpen => shadowImage != null && shadowImage.gameObject.activeSelf;

    private bool ManagerNullCheck()
    {
        // Returns true only when it had to look the manager up, whether or not that lookup found
        // one.
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
        // The whole root hierarchy survives scene loads; TurnOffAnimator destroys it when a
        // reverse run ends.
        DontDestroyOnLoad(transform.root);
    }

    private void Start()
    {
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
    }

    public void GoTransitionTowardsFarm()
    {
        // Random.Range with ints excludes the upper bound, so every index from 0 to Length-1 can
        // be picked. A null or empty array gives no text.
        string sentence = randomSentences != null && randomSentences.Length != 0
            ? randomSentences[Random.Range(0, randomSentences.Length)]
            : "";
        SetMiddleSectionOfTransition(null, null, sentence, 1, false);
    }

    public void StartCloudTransition()
    {
        RectTransform canvas = overlayCanvas;
        if (canvas == null)
        {
            ManagerNullCheck();
            if (manager != null && manager.overlayCanvas != null)
            {
                canvas = manager.overlayCanvas;
            }
        }

        canvas.gameObject.SetActive(true);
        anim.enabled = true;
        raycaster.enabled = true;
        anim.SetFloat("Direction", currentDirection);
        // Starts at normalized time 0 for forward runs and 1 for reverse runs.
        anim.Play("SaveSelectSlide", 0, currentDirection == 1 ? 0f : 1f);
        SaveManager.loadPercentage = 0;
        SaveManager.CheckLoadProgress(0);
    }

    public void Call1()
    {
        if (currentDirection == 1)
        {
            CloseMainMenu();
        }
    }

    public void Call2()
    {
        if (currentDirection != 1)
        {
            CloseMainMenu();
        }
    }

    public void CloseMainMenu()
    {
        ManagerNullCheck();
        if (mainMenu == null)
        {
            mainMenu = manager.mainMenu;
        }

        mainMenu.gameObject.SetActive(comingBack);
        // The holder is the button list's grandparent. It is shown only when heading into the
        // game, and the return branch below hides it again.
        GameObject buttonListHolder = manager.buttonListObject.transform.parent.parent.gameObject;
        buttonListHolder.SetActive(!comingBack);

        Transform cameraTransform = manager.cameraTransform;
        SaveManager saveManager = SaveManager.instance;

        if (comingBack)
        {
            manager.Settings_ClosePause();
            buttonListHolder.SetActive(false);
            cameraTransform.position = middleMainMenuPos + mainMenuPosAdjustment;
            SaveManager.DoSave(SaveManager.SaveType.Both, true);
            // Speed 0 freezes the slide partway through. CheckForSaveDone polls every 0.02 s and
            // restores speed 1 once SaveManager.saving is false.
            anim.speed = 0f;
            InvokeRepeating("CheckForSaveDone", 0f, 0.02f);
        }
        else
        {
            manager.Settings_CloseSaveSlots();
            cameraTransform.position = new Vector3(0f, 0f, cameraTransform.position.z);
            loadTask = saveManager.Load(saveManager.CurrentSaveSlot);
            manager.RemoveAllMenuObjects();
            anim.speed = 0f;
            // Fire-and-forget: if the load throws, CheckForLoadDone logs the exception and still
            // resumes the animation.
            _ = CheckForLoadDone();
        }

        manager.fadeOutGroup.interactable = true;
    }

    private async Task CheckForLoadDone()
    {
        try
        {
            // Awaiting a faulted task rethrows its exception. It is caught here so the animator is
            // always resumed and the raycaster released.
            await loadTask;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        anim.speed = 1f;
        raycaster.enabled = false;
    }

    private void CheckForSaveDone()
    {
        Debug.Log("Saving In Progress: While Returning To Menu");
        if (SaveManager.saving) return;

        Debug.Log("Saving Supposed to be Done, after attempting to return to menu.");
        SaveManager.instance.ResetMap();
        anim.speed = 1f;
        CancelInvoke("CheckForSaveDone");
    }

    public void TurnOffAnimator()
    {
        // Trace: the first call raises calledClose from 0 to 1 and does nothing else. The second
        // call acts according to direction and resets the count.
        if (currentDirection == 1 && calledClose == 1)
        {
            comingBack = false;
            calledClose = 0;
            // Sets up a reverse, return-to-menu run with no sprite or text.
            SetMiddleSectionOfTransition(null, null, "", -1, true);
            return;
        }
        if (currentDirection != 1 && calledClose == 1)
        {
            comingBack = false;
            calledClose = 0;
            Destroy(transform.root.gameObject);
            return;
        }
        calledClose++;
    }

    public void SetMiddleSectionOfTransition(Sprite middleSprite = null, Sprite[] animationSprites = null, string middleSentence = "", int direction = 1, bool returnToMenu = false)
    {
        bool hasSprite = middleSprite != null;
        middleImage.sprite = middleSprite;

        bool hasSentence = !string.IsNullOrEmpty(middleSentence);
        middleText.SetText(middleSentence);
        middleText.gameObject.SetActive(hasSentence);

        // The shadow image follows the middle sprite, so shadowTransitionIsOpen is true exactly
        // when a sprite was given.
        middleImage.gameObject.SetActive(hasSprite);
        shadowImage.gameObject.SetActive(hasSprite);

        currentDirection = direction;
        comingBack = returnToMenu;
        menuTransitionState = returnToMenu ? ETransitionNMenu.ReturningToMenu : ETransitionNMenu.None;
    }

    public void StopReturnToMenu()
    {
        comingBack = false;
        menuTransitionState = ETransitionNMenu.None;
    }

    public void CloudsCoverScreen()
    {
        anim.enabled = true;
        anim.speed = 1f;
        anim.Play("SaveSelectSlide", 0, 0.5f);
        touchingMiddle = true;
    }

    /// <summary>
    /// True while any cloud under DefaultCloudParent is still inside the camera's view.
    /// </summary>
    public bool CheckIfCloudsOnScreenBounds()
    {
        Transform clouds = transform.Find("DefaultCloudParent");
        Camera cam = Camera.main;
        if (clouds == null || cam == null) return false;
        // Only the children's pivot positions are tested, and they must lie strictly inside 0 to
        // 1. A cloud exactly on the edge, or partly visible with its pivot off screen, counts as
        // off screen.
        for (int i = 0; i < clouds.childCount; i++)
        {
            Vector3 v = cam.WorldToViewportPoint(clouds.GetChild(i).position);
            if (v.x > 0f && v.x < 1f && v.y > 0f && v.y < 1f) return true;
        }
        return false;
    }
}

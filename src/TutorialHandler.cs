/*
 * Shows one tutorial step at a time from TutorialDetails assets and records progress in
 * SaveManager's tutorial list. SetupATutorial skips a step that is already active or saved as
 * finished. Otherwise it shows the step as a full-screen overlay that blocks UI clicks, or as
 * world-placed text and image that can outline the farm area or point at the first market.
 * CancelTutorial hides every display and clears the active step. StopTutorial also saves the step
 * as finished and then tries to show the start tutorial, while Update pulses the highlight line
 * and bobs the image.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class TutorialHandler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is still null for any call made before this Start runs.
    /// </summary>
    public static TutorialHandler instance;

    public TutorialDetails startTutorial;
    public TutorialDetails destructTutorial;


    [ReadOnly]
    public TutorialDetails activeTut;

    public LineRenderer lineRend;

    public LineRenderer shadowLine;

    public TMP_Text textDisplay;

    public UnityEngine.UI.Image imageDisplay;
    /// <summary>
    /// World y the image bobs around. Every placement of the image in SetupATutorial sets it,
    /// because Update overwrites y each frame.
    /// </summary>
    float imageStartHeight;

    // Screen transparent so player cant click on ui
    public GameObject scr_TransparentBackground;
    public UnityEngine.UI.Image scr_Background;
    public TMP_Text scr_Text;


    private void Start()
    {
        instance = this;
    }

    private void Update()
    {
        if (lineRend.enabled)
        {
            // Width pulses between 0.10 and 0.20 as the sine advances 0.7 radians per second.
            lineRend.startWidth = 0.15f + (float)System.Math.Sin(Time.time * 0.7f) * 0.05f;
        }

        if (imageDisplay.enabled)
        {
            // Keeps x, bobs y up to 0.15 above and below imageStartHeight, and forces z to 0.
            imageDisplay.transform.position = new Vector3(
                imageDisplay.transform.position.x,
                imageStartHeight + (float)System.Math.Sin(Time.time) * 0.15f,
                0f);
        }
    }

    public void SetupATutorial(TutorialDetails details)
    {
        // Position of the save record in the list; used only when a record was found.
        int index = 0;


        if (activeTut == details)
        {
            return;
        }

        // Save records link to their asset through data. A step with no record can still be shown,
        // but no active flag is stored for it.
        SaveManager.Tutorials tut = SaveManager.instance.tutorials.Find(x => x.data == details);

        if (tut != null)
        {
            index = SaveManager.instance.tutorials.IndexOf(tut);

            if (SaveManager.instance.tutorials[index].finished)
            {
                return;
            }
        }

        Manager man = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        // Forced steps use only the full-screen background and text and skip the world-space line,
        // text and image setup.
        if (details.forcedOnScreen)
        {
            scr_TransparentBackground.gameObject.SetActive(true);

            scr_Background.gameObject.SetActive(true);
            scr_Background.rectTransform.sizeDelta = details.rectSizeForTutorialBackground;

            scr_Text.alignment = details.textAlignment;
            // A non-empty translation ID takes precedence over the literal text.
            scr_Text.text = string.IsNullOrEmpty(details.textTranslationID) ?
                details.textToDisplay : LanguageHandler.Instance.GetTranslation(details.textTranslationID);
        }
        else
        {
            // Default anchor for the text and image; the highlight branches replace it.
            Vector2 posAdjust = details.pos;

            if (details.highlightAnArea)
            {
                lineRend.enabled = true;
                shadowLine.enabled = true;

                if (details.farmArea)
                {
                    // Refreshes the farm bounds before reading them; x holds the two x bounds and
                    // y the two y bounds.
                    man.CalculateFarmArea();

                    var x = man.farmAreaXBounds;
                    var y = man.farmAreaYBounds;

                    // Draws the rectangle corner by corner, scaled by 1.1 about the origin, with
                    // the shadow 0.125 lower before scaling. For example, x bounds (-5, 5) and y
                    // bounds (-3, 3) give corners from (-5.5, -3.3) to (5.5, 3.3), and the text
                    // anchor below becomes (0, 3.6).
                    lineRend.SetPosition(0, new Vector2(x.x, y.x) * 1.1f);
                    shadowLine.SetPosition(0, new Vector2(x.x, y.x - 0.125f) * 1.1f);

                    lineRend.SetPosition(1, new Vector2(x.x, y.y) * 1.1f);
                    shadowLine.SetPosition(1, new Vector2(x.x, y.y - 0.125f) * 1.1f);

                    lineRend.SetPosition(2, new Vector2(x.y, y.y) * 1.1f);
                    shadowLine.SetPosition(2, new Vector2(x.y, y.y - 0.125f) * 1.1f);

                    lineRend.SetPosition(3, new Vector2(x.y, y.x) * 1.1f);
                    shadowLine.SetPosition(3, new Vector2(x.y, y.x - 0.125f) * 1.1f);

                    posAdjust = new Vector2((x.y + x.x) / 2, y.y * 1.2f);
                }
                else if (details.market)
                {
                    // Uses the first market in the manager's list and places the text 1.2 units
                    // above it.
                    var marketPos = man.markets[0].transform.position;

                    posAdjust = new Vector3(0f, 1.2f, 0f) + marketPos;
                }
            }
            else
            {
                lineRend.enabled = false;
                shadowLine.enabled = false;
            }

            // Text shows only when textToDisplay is not empty, even when a translation ID is set.
            if (details.textToDisplay != "")
            {
                textDisplay.transform.position = posAdjust;
                textDisplay.text =
                    string.IsNullOrEmpty(details.textTranslationID) ?
                    details.textToDisplay : LanguageHandler.Instance.GetTranslation(details.textTranslationID);

                textDisplay.enabled = true;
                textDisplay.alignment = details.textAlignment;

                // Without a sprite, the manager's base circle in its base colour becomes a
                // backdrop for the text, sized by rectSizeForTutorialBackground.
                if (details.spriteToDisplay == null)
                {
                    imageDisplay.sprite = man.ui_circleBase;
                    imageDisplay.color = man.ui_baseColor;

                    imageDisplay.useSpriteMesh = true;
                    imageDisplay.preserveAspect = true;

                    imageDisplay.rectTransform.sizeDelta = details.rectSizeForTutorialBackground;

                    imageDisplay.transform.position = posAdjust;
                    imageStartHeight = imageDisplay.transform.position.y;
                }
            }
            else
            {
                textDisplay.enabled = false;
            }

            if (details.spriteToDisplay != null)
            {
                imageDisplay.sprite = details.spriteToDisplay;
                imageDisplay.color = Color.white;

                imageDisplay.useSpriteMesh = true;
                imageDisplay.preserveAspect = true;

                imageDisplay.SetNativeSize();

                // Raises the image by half its native height, reading 100 pixels as one world
                // unit, so a 200-pixel-tall sprite moves up 1.0.
                imageDisplay.transform.position = posAdjust + new Vector2(0f, imageDisplay.rectTransform.sizeDelta.y / 100f / 2f);

                imageDisplay.enabled = true;

                imageStartHeight = imageDisplay.transform.position.y;
            }
            else
            {
                // With no sprite, the backdrop circle follows the text's visibility, so it stays
                // hidden when there is no text.
                imageDisplay.enabled = textDisplay.enabled;
            }
        }


        activeTut = details;

        if (tut != null)
        {
            // Marks the save record active only after the displays are set up.
            SaveManager.instance.tutorials[index].currentlyActive = true;
        }
    }

    /// <summary>
    /// The record's currentlyActive flag is cleared here only when no record is passed in;
    /// StopTutorial clears it itself before calling.
    /// </summary>
    public void CancelTutorial(SaveManager.Tutorials tut = null)
    {
        if (tut == null)
        {
            tut = SaveManager.instance.tutorials.Find(x => x.data == activeTut);

            if (tut != null)
            {
                int index = SaveManager.instance.tutorials.IndexOf(tut);
                SaveManager.instance.tutorials[index].currentlyActive = false;
            }
        }

        if (lineRend.enabled)
        {
            lineRend.enabled = false;
        }
        if (shadowLine.enabled)
        {
            shadowLine.enabled = false;
        }
        if (imageDisplay.enabled)
        {
            imageDisplay.enabled = false;
        }
        if (textDisplay.enabled)
        {
            textDisplay.enabled = false;
        }

        if (scr_Background.gameObject.activeSelf)
        {
            scr_Background.gameObject.SetActive(false);
        }

        if (scr_TransparentBackground.activeSelf)
        {
            scr_TransparentBackground.SetActive(false);
        }

        // Clearing activeTut lets SetupATutorial show the same step again later.
        activeTut = null;
    }

    /*
    Tutorial cannot comeback again
    */
    public void StopTutorial()
    {
        // A finished record makes SetupATutorial refuse this step from then on.
        var tut = SaveManager.instance.tutorials.Find(x => x.data == activeTut);

        if (tut != null)
        {
            int index = SaveManager.instance.tutorials.IndexOf(tut);
            SaveManager.instance.tutorials[index].finished = true;
            SaveManager.instance.tutorials[index].currentlyActive = false;
        }

        if (activeTut != null)
        {
            Debug.LogWarning("Stop Tutorial");
        }

        CancelTutorial(tut);

        // Loaded on every call but used only when startTutorial isn't assigned, to find the step
        // with index 0.
        List<TutorialDetails> allTutorials = Resources.LoadAll<TutorialDetails>("Tutorials").ToList();

        var tutNext = startTutorial != null ?
            startTutorial :
            allTutorials.Find(x => x.index == 0);

        // A finished next step is not shown. A null result equals the just-cleared activeTut, so
        // SetupATutorial returns at once.
        SetupATutorial(tutNext);
    }
}

/*
 * Lets the user name, describe and recolour a level handed over by the previous state, then saves
 * it to the local level list and moves on to publishing. The editColor setter drives the colour
 * panel: opening it randomizes the swatch buttons, and closing it applies the level colour to the
 * background. FixedUpdate hides the validate button while the title is the placeholder or too
 * short.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StateEditLevel : StateProcess
{
    /// <summary>
    /// The level received through extra in Init. Close and Validate pass it on to the next state.
    /// </summary>
    PW_Level level;

    public InputField inputTitle;
    public InputField inputDescription;
    public RawImage image;
    public Button button_Validate;
    public GameObject text_indix;

    public GameObject panelButtons;
    public GameObject buttons;
    public Image backgroundColor;

    bool _editColor = false;
    /// <summary>
    /// Setting true shows the panel and gives every swatch child a random colour. Squaring each
    /// channel pushes swatches toward darker values, so 0.5 becomes 0.25. Setting false paints the
    /// background with the level colour and hides the panel.
    /// </summary>
    bool editColor
    {
        get
        {
            return _editColor;
        }

        set
        {
            _editColor = value;

            if (value == true)
            {
                panelButtons.SetActive(true);
                for (int i = 0; i < buttons.transform.childCount; ++i)
                {
                    Transform child = buttons.transform.GetChild(i);

                    if (child != null)
                    {
                        Image img = child.GetComponent<Image>();
                        img.color = new Color(Mathf.Pow(UnityEngine.Random.value, 2) , Mathf.Pow(UnityEngine.Random.value, 2) , Mathf.Pow(UnityEngine.Random.value, 2) );
                    }
                }
            }
            else
            {
                backgroundColor.color = level.color.GetColor();
                panelButtons.SetActive(false);
            }
        }
    }

    public override void Init()
    {
        Debug.LogError("No way to be here");

        level = (PW_Level)extra;
        // The level's author is overwritten with the current user's ID and name.
        level.author.ID = Game.instance.gameData.user.ID;
        level.author.name = Game.instance.gameData.user.name;

        // Empty fields get placeholder texts, which Validate recognises later.
        if (level.name != null && level.name.Length > 0)
            inputTitle.text= level.name;
        else
            inputTitle.text = "<SET NAME>";


        if (string.IsNullOrEmpty(level.description) == false)
            inputDescription.text = level.description;
        else
            inputDescription.text = "<SET DESCRIPTION>";


        if (inputTitle.text == "<SET NAME>" || inputTitle.text.Length < 5)
        {
            text_indix.gameObject.SetActive(true);
        }
        else
        {
            text_indix.gameObject.SetActive(false);
        }
        level.LoadThumb(image);

        backgroundColor.color = level.color.GetColor();

        panelButtons.SetActive(false);
    }

    public void FixedUpdate()
    {
        // Validation needs a title of at least four characters that is not the placeholder.
        if (inputTitle.text == "<SET NAME>" || inputTitle.text.Length < 4)
        {
            button_Validate.gameObject.SetActive(false);
            text_indix.gameObject.SetActive(true);
        }
        else
        {
            button_Validate.gameObject.SetActive(true);
            text_indix.gameObject.SetActive(false);
        }
    }
    public override void Exit()
    {
    }

    public void OnClickClose()
    {
        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
        Process.SetState(typeof(StateBuildSetup), level);
    }

    public void OnClickValidate()
    {
        if (level != null)
        {
            if (GoogleAnalytics.instance)
            {
                GoogleAnalytics.LogEvent("CreateLevel", level.config.mode.ToString(), string.Empty);
            }
            level.name = inputTitle.text;

            // The description placeholder is saved as an empty string.
            if (inputDescription.text != "<SET DESCRIPTION>")
                level.description = inputDescription.text;
            else
                level.description = string.Empty;

            // The level is saved, added to the local list and that list saved, before its meshes
            // are cleared and the publish state gets the level.
            level.SaveAll();

            Data.instance.AddNewLevel(level, LIST_LEVEL_TYPE.LOCAL);
            Data.instance.Save(LIST_LEVEL_TYPE.LOCAL);

            level.ClearMeshes();
            Process.SetState(typeof(StateBuildPublish), level);
        }
    }

    public void OnClickChangeColor(int nb)
    {
        // Looks up the child named Button_ plus nb, so nb 3 finds Button_3, and copies that
        // swatch's colour into the level. A missing child leaves everything unchanged.
        Transform choice = buttons.transform.FindChild("Button_" + nb);
        if (choice != null)
        {
            Image img = choice.GetComponent<Image>();
            level.color.Set(img.color);
            editColor = false;
        }
    }

    public void OnClickOpenColorPanel()
    {
        editColor = !editColor;
    }
}

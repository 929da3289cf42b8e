/*
 * Builds the story passage screen. Render(story, variables, index) picks a passage, clears the
 * children made for the last one, and calls PlayPassage. PlayPassage parses the text through
 * FormatParser into pieces and turns each piece into a text, image, skill, damage, relation,
 * animation, sound or smudge child under page1, then adds the choice controls. Every created
 * object is tracked in passageChildren so the next rebuild can destroy it and font changes can be
 * reapplied. Choice clicks go to StoryController.OnClickPassage, Update counts time spent on the
 * current passage, and Enter posts the reader's font and volume settings as telemetry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OrbCreationExtensions;

public class ViewPassage : View
{
	public GameObject page1;
	public GameObject tmpPrefab;
	public List<GameObject> imagePrefabs;
	public GameObject selectPrefab;
	public GameObject buttonPrefab;
	public GameObject buttonVictoryPrefab;
	public GameObject buttonDeathPrefab;
	public GameObject revealImagePrefab;
	public GameObject animationPrefab;
	public GameObject passageRelationPrefab;
	public GameObject passageSkillPrefab;
	public GameObject passageDamagePrefab;
	public GameObject passageSoundPrefab;
	public GameObject scrollView;
	/// <summary>
	/// Choice rows made by AddLinkSelect for the current passage; their Tick children are toggled
	/// as a group so only one shows.
	/// </summary>
	List<GameObject> selectLinks = new List<GameObject>();
	PassageLink selectedLink;
	StoryController storyController;
	/// <summary>
	/// Every object created for the shown passage; the private Render destroys all of them and
	/// OnlyUpdateText restyles the text ones.
	/// </summary>
	List<GameObject> passageChildren = new List<GameObject>();
    Story story;
    Passage passage;
    Hashtable variables;
    /// <summary>
    /// Latest parse result; replaced with a new instance on each rebuild and then by PlayPassage.
    /// </summary>
    PassageTextResult textResult;
    /// <summary>
    /// First content piece the PlayPassage loop handles; the rebuild sets it to 0 so every piece is
    /// added.
    /// </summary>
    int stoppedContentIndex;
    /// <summary>
    /// Seconds spent on the current passage, counted in Update.
    /// </summary>
    public float timeSpent;
    /// <summary>
    /// Count of space-separated tokens in the shown passage text, set by PlayPassage.
    /// </summary>
    public float wordCount;
    /// <summary>
    /// Index seen in the previous Update, compared with index to detect a passage change.
    /// </summary>
    int oldIndex;
    /// <summary>
    /// Starts at -1 so the first Render call never takes the same-passage shortcut.
    /// </summary>
    int index = -1;
    /// <summary>
    /// Mirrors the value last passed to SetActive; needed because SetActive keeps the GameObject
    /// active either way, so Update keeps running while the view is hidden.
    /// </summary>
    bool isActive;


	/// <summary>
	/// Caches the controller that the choice buttons' click handlers call.
	/// </summary>
	void Start() {
		storyController = StoryController.instance;
	}

	/// <summary>
	/// Fonts are reapplied before the view shows so the current font settings appear on a passage
	/// that is already built; the telemetry is sent on every entry.
	/// </summary>
	public override void Enter() {
		SoundController.instance.StopEffects();
		CameraController.instance.ShowLayer(false, "Default");
        OnlyUpdateText();
		SetActive(true);
		StartCoroutine(WaitForAnimation(animationEnter, false));
        // Record the font information in the telemetry so we can tell what fonts are popular etc.
        var settings = new TelemetryParameters();
        settings.Add("font_size", FontController.instance.fontSize);
        // NOTE This uses the underlying font resource name to tell us which font was being used so we will
        // need to know the specific names for newly added fonts.
        settings.Add("font_family", FontController.instance.font.fontInfo.Name);
            
        settings.Add("master_volume", SoundController.instance.masterVolumeSlider.value);
        settings.Add("music_volume", SoundController.instance.musicVolumeSlider.value);
        settings.Add("effect_volume", SoundController.instance.effectVolumeSlider.value);
        Pops.instance.PostTelemetry("settings", settings);
	}

    /// <summary>
    /// Hides the menu and plays the story's music on every call. With the same story and index as
    /// last time, only fonts are refreshed: existing children and the temporary damage, relation
    /// and skill values stay, and variables is not replaced. Otherwise the temporary values are
    /// reset, the three arguments are stored and the view is rebuilt.
    /// </summary>
    public void Render(Story story, Hashtable variables, int index) {
		PassageMenuController.instance.Hide();
		SoundController.instance.Play(story.data.music, true, 1f);

        if (this.story == story && this.index == index) {
            OnlyUpdateText();
            return;
        }

        DamageController.instance.ResetTempDamage();
        RelationController.instance.ResetTempRelation();
        SkillController.instance.ResetTempSkill();

        this.story = story;
        this.variables = variables;
        this.index = index;

        Render();
    }

    /// <summary>
    /// Rebuilds from stored state; returns with no change while no story has been rendered.
    /// </summary>
    void Render() {
    	if (story == null) {
    		return;
    	}

    	// Listeners are removed before Destroy because Destroy only takes effect at the end of the
    	// frame, so the old buttons stop reacting at once.
    	foreach (GameObject go in passageChildren) {
    		Button b = go.GetComponent<Button>();
    		if (b != null) {
    			b.onClick.RemoveAllListeners();
    		}
    		Destroy(go);
    	}
    	passageChildren.Clear();
        // Starting at piece 0 with a fresh parse result makes PlayPassage parse the whole passage
        // from its start.
        stoppedContentIndex = 0;
        textResult = new PassageTextResult();
		// Scrolls back to the top; 1 is the top in ScrollRect's normalized vertical position.
		scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
        // index must be a valid position in story.Passages.
        passage = story.Passages[index];
		PlayPassage();
    }

    /// <summary>
    /// Applies the current FontController size and font to every text child without rebuilding;
    /// children without a TextMeshProUGUI are skipped.
    /// </summary>
    void OnlyUpdateText() {
        foreach (GameObject go in passageChildren) {
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            if (text != null) {
                text.fontSize = FontController.instance.fontSize;
                text.font = FontController.instance.font;
            }
        }
    }

    /// <summary>
    /// Parses the passage and adds one child per content piece in order, then the choices. With
    /// text left from an earlier parse, parsing continues from textResult.endIndex instead of the
    /// passage start.
    /// </summary>
    void PlayPassage() {
        if (textResult.text != null) {
            textResult = FormatParser.ParsePassageText(textResult.text, textResult.endIndex, variables);
        } else {
            textResult = FormatParser.ParsePassageText(passage.Text, 0, variables);
        }

        // Links are taken out of the parsed text, and links.text, the text without them, is what
        // gets split and shown.
        PassageLinksResult links = FormatParser.ParsePassageLinks(textResult.text);

        List<string> contents = FormatParser.SplitPassageText(links.text);

        // Splits on single spaces, so "Hello brave pilot" gives 3, while a double space adds an
        // empty token to the count.
        wordCount = links.text.Split(' ').Length;

        for (int i = stoppedContentIndex; i < contents.Count; i++) {
            string t = contents[i];
            // Regex.Match returns the leftmost tag in the piece, and at the same position the
            // alternatives are tried in order, so "[image" is tried before "[img". With no match
            // Value is empty and the piece goes to AddText. [xgesture and [xtap have no case and
            // also reach AddText, while [video pieces produce no child.
            Match m = Regex.Match(t, @"\[video|\[image|\[img|\[effect|\[sound|\[xgesture|\[animation|\[xtap|\[xskill|\[xrelation|\[xdamage");
            switch(m.Value) {
                case "[video":
                    break;
                case "[image":
                case "[img":
                    AddImage(t, m.Value);
                    break;
                case "[xskill":
                    AddSkill(t, m.Value);
                    break;
                case "[xdamage":
                    AddDamage(t, m.Value);
                    break;
                case "[xrelation":
                    AddRelation(t, m.Value);
                    break;
                case "[animation":
                    AddAnimationEffect(t);
                    break;
                case "[sound":
                    AddSoundEffect(t);
                    break;
                case "[effect":
                    AddTextEffect(t);
                    break;
                default:
                	AddText(t);
                	break;
            }
        }


        // Cleared before the new choices are added so the tick group holds only this passage's
        // rows.
        selectLinks.Clear();

        // Two or more links make a choose-then-confirm list; otherwise the first link becomes a
        // single button that advances at once.
        if (links.links.Count > 1) {
        	foreach (PassageLink link in links.links) {
        		AddLinkSelect(link);
        	}
        	AddLinkConfirm();
    	} else {
    		AddLinkButton(links.links[0]);
    	}

    }

    /// <summary>
    /// Instantiates a randomly picked image prefab (Random.Range with ints excludes the upper
    /// bound, so any list entry can come up) and fills its photo. The sprite comes from
    /// ResourceController when it has the name, else from the story's embedded image bytes, else
    /// LoadSprite is called anyway.
    /// </summary>
    void AddImage(string t, string matchValue) {
    	GameObject container = Instantiate(imagePrefabs[UnityEngine.Random.Range(0, imagePrefabs.Count)]);
    	container.transform.SetParent(page1.transform, false);

    	PassagePhotoHelper photoHelper = container.GetComponent<PassagePhotoHelper>();
    	Image image = photoHelper.photo;

    	string fileName = FormatParser.ParseImageNameFromTag(t, matchValue);
    	ResourceController resourceController = ResourceController.instance;
    	Sprite sprite;

    	if (resourceController.HasSprite(fileName)) {
    		sprite = resourceController.LoadSprite(fileName);
    		image.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);
    	} else if (story.embeddedTextureBytes != null && story.embeddedTextureBytes.ContainsKey(fileName)) {
			// 2x2 is only a starting size; LoadImage replaces it with the decoded image's
			// dimensions.
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(story.embeddedTextureBytes[fileName]);
    		// The sprite covers the whole texture, with its pivot at the center in normalized
    		// units.
    		sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            image.sprite = sprite ;
    	} else {
            sprite = resourceController.LoadSprite(fileName);
            image.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);
    	}

        passageChildren.Add(container);
    }

    /// <summary>
    /// Shows a skill change. The helper stores "$skill_" plus the parsed name and the value. With
    /// value 2 and the matching _name variable holding "Aim", the label reads "+2 Aim". A value of
    /// -1 reads "-1 Aim" from the number's own sign, and 0 reads "0 Aim". Clicking opens the skills
    /// view.
    /// </summary>
    void AddSkill(string t, string matchValue) {
        GameObject skillContainer = Instantiate(passageSkillPrefab);
        skillContainer.transform.SetParent(page1.transform, false);

        PassageSkillHelper skillHelper = skillContainer.GetComponent<PassageSkillHelper>();

        SkillVariable skillVariable = FormatParser.ParseSkillFromTag(t, matchValue);
        skillHelper.skillVariable = "$skill_" + skillVariable.variable;
        skillHelper.skillValue = skillVariable.value;

        skillHelper.skillUpText.text = (skillVariable.value > 0 ? "+" : string.Empty) + skillVariable.value + " " + variables.GetString("$skill_" + skillVariable.variable + "_name");

        string fileName = "skill_" + skillVariable.variable + "_icon";
        Sprite sprite = ResourceController.instance.LoadSprite(fileName);
        skillHelper.icon.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        Button skillButton = skillContainer.GetComponent<Button>();

        skillButton.onClick.AddListener(() => {
            ViewController.instance.ChangeView(ViewController.instance.viewSkills);
        });

        passageChildren.Add(skillContainer);
    }

    /// <summary>
    /// Shows damage to a plane part. The helper gets "$planehp_" plus the part, the same key form
    /// ViewPlane maps to its part images. The label puts "-" before the value, so 5 shows as "-5",
    /// and the part name comes from DamageController.GetPartName. Clicking opens the plane view.
    /// </summary>
    void AddDamage(string t, string matchValue) {
        GameObject damageContainer = Instantiate(passageDamagePrefab);
        damageContainer.transform.SetParent(page1.transform, false);

        PassageDamageHelper damageHelper = damageContainer.GetComponent<PassageDamageHelper>();

        DamageVariable damageVariable = FormatParser.ParseDamageFromTag(t, matchValue);

        damageHelper.damageVariable = "$planehp_" + damageVariable.variable;
        damageHelper.damageValue = damageVariable.value;

        damageHelper.damageValueText.text = "-" + damageVariable.value.ToString();
        damageHelper.damageTypeText.text = DamageController.GetPartName(damageVariable.variable);

        Button damageButton = damageContainer.GetComponent<Button>();

        damageButton.onClick.AddListener(() => {
            ViewController.instance.ChangeView(ViewController.instance.viewPlane);
        });

        passageChildren.Add(damageContainer);
    }

    /// <summary>
    /// Shows a relation change keyed "$relation_" plus the parsed name, with the flavour line in
    /// curly quotes and a portrait from relation_&lt;name&gt;_icon. Clicking opens the relations
    /// view.
    /// </summary>
    void AddRelation(string t, string matchValue) {
        GameObject relationContainer = Instantiate(passageRelationPrefab);
        relationContainer.transform.SetParent(page1.transform, false);

        PassageRelationHelper relationHelper = relationContainer.GetComponent<PassageRelationHelper>();

        RelationVariable relationVariable = FormatParser.ParseRelationFromTag(t, matchValue);
        relationHelper.relationVariable = "$relation_" + relationVariable.variable; 
        relationHelper.relationValue = relationVariable.value;
        relationHelper.flavour.text = "“" + relationVariable.flavour + "”";

        string fileName = "relation_" + relationVariable.variable + "_icon";
        Sprite sprite = ResourceController.instance.LoadSprite(fileName);
        relationHelper.portrait.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        Button relationButton = relationContainer.GetComponent<Button>();

        relationButton.onClick.AddListener(() => {
            ViewController.instance.ChangeView(ViewController.instance.viewRelations);
        });

        passageChildren.Add(relationContainer);
    }

    /// <summary>
    /// Fires the tag's trigger on the prefab's Animator and sizes the object to page1 through
    /// AdjustImageSize.
    /// </summary>
    void AddAnimationEffect(string t) {
        GameObject animationObject = Instantiate(animationPrefab);
        animationObject.transform.SetParent(page1.transform, false);
        AnimationEffect animationEffect = FormatParser.ParseAnimationEffectFromTag(t);

        Animator animator = animationObject.GetComponent<Animator>();
        animator.SetTrigger(animationEffect.trigger);

        animationObject.GetComponent<AdjustImageSize>().SetTarget(page1);

        passageChildren.Add(animationObject);
    }

    /// <summary>
    /// Style tags are converted first, then the text is trimmed and escape sequences such as \n are
    /// unescaped; a piece that ends up empty, such as whitespace between tags, creates no object.
    /// </summary>
    void AddText(string t) {
        t = FormatParser.ReplaceStyleTags(t);
        t = Regex.Unescape(t.Trim());
    	if (string.IsNullOrEmpty(t)) {
    		return;
    	}
    	GameObject textMeshProObject = Instantiate(tmpPrefab);
		textMeshProObject.transform.SetParent(page1.transform, false);
		TextMeshProUGUI text = textMeshProObject.GetComponent<TextMeshProUGUI>();
		text.fontSize = FontController.instance.fontSize;
		text.font = FontController.instance.font;

		passageChildren.Add(textMeshProObject);

		text.text = t;
    }

    /// <summary>
    /// Only the "smudge" type creates anything; other types add no child.
    /// </summary>
    void AddTextEffect(string t) {
		TextEffect te = FormatParser.ParseTextEffectFromTag(t);

		switch (te.type) {
			case "smudge":
                GameObject imageRevealObject = Instantiate(revealImagePrefab);
				imageRevealObject.transform.SetParent(page1.transform, false);
                imageRevealObject.GetComponent<AdjustImageSize>().SetTarget(page1);

                passageChildren.Add(imageRevealObject);

                GameObject smudge = imageRevealObject.transform.FindChild("Smudge").gameObject;
                GameObject text = imageRevealObject.transform.FindChild("Text").gameObject;

                Button smudgeButton = imageRevealObject.GetComponent<Button>();
                // The first click reveals the Smudge and Text children, makes the object's own
                // Image fully transparent, starts RemoveSmudge, and removes all listeners so later
                // clicks do nothing.
                smudgeButton.onClick.AddListener(() => {
                    smudge.SetActive(true);
                    text.SetActive(true);

                    Image i = imageRevealObject.GetComponent<Image>();
                    Color c = i.color;
                    c.a = 0f;
                    i.color = c;

                    smudge.GetComponent<RemoveInkSmudge>().RemoveSmudge();

                    smudgeButton.onClick.RemoveAllListeners();
                });

                // Both children stay hidden until the first click.
                smudge.SetActive(false);
                text.SetActive(false);
				break;
		}
    }

    /// <summary>
    /// A clip that fails to load is logged and skipped, so no child is added for it.
    /// </summary>
    void AddSoundEffect(string t) {
        SoundEffect se = FormatParser.ParseSoundEffectFromTag(t);
        AudioClip audioClip = ResourceController.instance.LoadSound(se.sound);

        if (audioClip == null) {
            Debug.Log("No audio clip named: " + se.sound);
            return;
        }

        GameObject go = Instantiate(passageSoundPrefab);
        AudioSource audioSource = go.GetComponent<AudioSource>();
        audioSource.clip = audioClip;
        passageChildren.Add(go);
        go.transform.SetParent(page1.transform, false);
    }

    /// <summary>
    /// Adds one choice row. A link with a requirement is enabled only if IsRequirementSuccessful
    /// passes for the current variables; a disabled row shows half-transparent black text. Clicking
    /// stores the link, moves the tick to this row and enables the confirm button.
    /// </summary>
    void AddLinkSelect(PassageLink link) {
        GameObject goButton = Instantiate(selectPrefab);
        Button button = goButton.GetComponent<Button>();
        Text text = goButton.GetComponentInChildren<Text>();

        if (!string.IsNullOrEmpty(link.Requirement)) {
            button.interactable = link.IsRequirementSuccessful(variables);

            if (!button.interactable) {
            	Color c = Color.black;
	            c.a = 0.5f;
	            text.color = c;
            }
        }

        goButton.transform.SetParent(page1.transform, false);
        goButton.name = "PassageSelect";
        text.text = link.Text;
        // A label containing "(risky)" in any letter case shows the Stamp child, and the shown
        // label has "(risky)" or "(Risky)" removed.
        if (link.Text.ToLower().Contains("(risky)")) {
            text.text = Regex.Replace(link.Text, @"\([Rr]isky\)", string.Empty);
            goButton.transform.FindChild("Stamp").gameObject.SetActive(true);
        }

        button.onClick.AddListener(() => {
            selectedLink = link;
            foreach (GameObject g in selectLinks) {
                g.transform.Find("Tick").gameObject.SetActive(false);
            }
            goButton.transform.Find("Tick").gameObject.SetActive(true);
            // confirmButton is read when the row is clicked, not when the handler is made, so it
            // works even though AddLinkConfirm runs after all rows are added.
            confirmButton.interactable = true;
        }); 

        passageChildren.Add(goButton);
        selectLinks.Add(goButton);
    }

    /// <summary>
    /// Set by AddLinkConfirm; choice rows enable it on click.
    /// </summary>
    Button confirmButton;

    /// <summary>
    /// Starts disabled so nothing can be sent before a row is picked; a click passes the selected
    /// link's Name to StoryController.
    /// </summary>
    void AddLinkConfirm() {
        GameObject goButton = Instantiate(buttonPrefab);
        Button button = goButton.GetComponent<Button>();
        button.interactable = false;
        goButton.transform.SetParent(page1.transform, false);
        goButton.name = "ConfirmButton";
        Text text = goButton.GetComponentInChildren<Text>();
        text.text = "Confirm";

        button.onClick.AddListener(() => {
            storyController.OnClickPassage(selectedLink.Name);
        });

        confirmButton = button;

        passageChildren.Add(goButton);
    }

    /// <summary>
    /// Single-link case: a link name equal to victory or gameover, ignoring case, picks the
    /// matching prefab, and any other name gets the normal button. A click sends the link's Name to
    /// StoryController.
    /// </summary>
    void AddLinkButton(PassageLink link) {
    	GameObject goButton;
    	if (link.Name.ToLower() == "victory") {
    		goButton = Instantiate(buttonVictoryPrefab);
    	} else if (link.Name.ToLower() == "gameover") {
    		goButton = Instantiate(buttonDeathPrefab);
    	} else {
    		goButton = Instantiate(buttonPrefab);
    	}
        Button button = goButton.GetComponent<Button>();        
        goButton.transform.SetParent(page1.transform, false);
        goButton.name = "LinkButton";
        Text text = goButton.GetComponentInChildren<Text>();
        text.text = link.Text;

        button.onClick.AddListener(() => {
            storyController.OnClickPassage(link.Name);
        });

        passageChildren.Add(goButton);
    }

    /// <summary>
    /// Time counts only while the application has focus, the view is active and the index matches
    /// the last frame's. On the frame the index changes, say from 3 to 4, nothing is added:
    /// timeSpent becomes 0 and oldIndex takes 4, so counting resumes on the next frame.
    /// </summary>
    void Update() {
        if (Pops.instance.IsApplicationInFocus() && oldIndex == index && isActive) {
            timeSpent += Time.deltaTime;
        }

        if (oldIndex != index) {
            timeSpent = 0f;
        }
        oldIndex = index;
    }

	/// <summary>
	/// Plays the exit animation, shows the Default camera layer again and stops effects. It then
	/// frees unused assets and forces a garbage collection before hiding the passage menu.
	/// </summary>
	public override void Exit() {
		StartCoroutine(WaitForAnimation(animationExit, true));
		CameraController.instance.ShowLayer(true, "Default");
		SoundController.instance.StopEffects();
		Resources.UnloadUnusedAssets();
		GC.Collect();
		PassageMenuController.instance.Hide();
	}

	/// <summary>
	/// The GameObject stays active in both cases; visibility and input come from the CanvasGroup,
	/// and isActive records the state for Update.
	/// </summary>
	public override void SetActive(bool value) {
        isActive = value;
		gameObject.SetActive(true);
		if (value) {
            gameObject.GetComponent<CanvasGroup>().alpha = 1f;
            gameObject.GetComponent<CanvasGroup>().interactable = true;
			gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
		} else {
			gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			gameObject.GetComponent<CanvasGroup>().interactable = false;
			gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
		}
	}
}

// The start's scene: builds, under an inactive root, the objects that a Unity scene of the game
// would hold (managers, the Canvas with every view, the prefabs the views instantiate), wires the
// buttons as the scene would, and registers the "airfield" scene. The caller activates the root.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class GameScene
{
	public static GameObject Build()
	{
		// The root stays inactive while it is filled, so no component added below wakes before its
		// fields are set; Program activates it as soon as Build returns.
		var root = new GameObject("Root");
		root.SetActive(false);
		// Prefabs stays inactive even after the root is activated, so HostScreen never prints the
		// templates under it. Each template keeps activeSelf true, so a copy made with Instantiate
		// and parented into a visible container does show.
		var prefabs = Child(root, "Prefabs");
		prefabs.SetActive(false);

		// Managers come first, so their Awake has run when the Canvas's objects are enabled.
		var managers = Child(root, "Managers");
		// Canvas is the later sibling of Managers, so everything under it is printed after
		// whatever the managers hold.
		var canvas = Child(root, "Canvas");
		canvas.AddComponent<Canvas>();
		// The reference resolution is portrait: 1080 wide by 1920 high.
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);

		// ViewController sits on the root itself, and every view field is filled here before
		// activation.
		var views = root.AddComponent<ViewController>();
		// Each builder adds its view as the next child of Canvas, so views are printed in this
		// order. A view built later also draws over an earlier one when both are active.
		views.viewMenuStart = BuildMenu(canvas);
		views.viewChapters = BuildChapters(canvas, prefabs);
		views.viewPassage = BuildPassage(canvas, prefabs);
		views.viewEndScreen = BuildEndScreen(canvas);
		// Options and Inventory are plain Views. Their controls are added further down, once the
		// managers they call exist.
		views.viewOptions = Child(canvas, "Options").AddComponent<View>();
		views.viewInventory = Child(canvas, "Inventory").AddComponent<View>();
		views.viewLogin = BuildLogin(canvas);
		views.viewRegister = BuildRegister(canvas);
		views.viewResetPassword = BuildResetPassword(canvas);
		views.viewSkills = BuildSkills(canvas, prefabs);
		views.viewRelations = BuildRelations(canvas, prefabs);
		views.viewPlane = BuildPlane(canvas);

		managers.AddComponent<AppStart>();
		managers.AddComponent<Pops>();
		managers.AddComponent<PopsInventory>();
		managers.AddComponent<StoryController>();
		managers.AddComponent<StoreController>();
		managers.AddComponent<ResourceController>();
		managers.AddComponent<DamageController>();
		managers.AddComponent<SkillController>();
		managers.AddComponent<RelationController>();
		// Game, sound and font are kept because BuildOptions binds the options controls straight
		// to these component instances.
		var game = managers.AddComponent<GameController>();
		var sound = managers.AddComponent<SoundController>();
		var font = managers.AddComponent<FontController>();

		// This must follow the AddComponent calls above, since the sliders and buttons bind to
		// those instances directly rather than through a static instance.
		BuildOptions(views, game, sound, font);
		Label(Child(views.viewInventory.gameObject, "Title"), "Purchases");
		Button(views.viewInventory.gameObject, "Back", OnBack);
		// The loading screen, news feed and modal come after all views, so they are the last
		// children of Canvas and draw over the views. The modal is added last, so it is on top.
		BuildLoadingScreen(canvas, managers.AddComponent<LoadingScreenController>());
		BuildPassageMenu(canvas, views);
		BuildNewsFeed(canvas);
		BuildModal(canvas);
		Child(root, "Checkpoint").AddComponent<Animator>();

		// The camera is built only inside this action, each time StandIn runs it for the
		// "airfield" scene, never as part of the start scene.
		StandIn.RegisterScene("airfield", () =>
		{
			var camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<CameraController>();
		});
		return root;
	}

	static ViewMenuStart BuildMenu(GameObject canvas)
	{
		var view = Child(canvas, "MenuStart").AddComponent<ViewMenuStart>();
		var go = view.gameObject;
		// The whole button object is stored so ViewMenuStart.ShowContinue can hide it. The lambdas
		// read the static instances when clicked, not now, so they reach whatever is set after
		// activation.
		view.continueButton = Button(go, "Continue", () => StoryController.instance.ContinueStory()).gameObject;
		Button(go, "Chapters", () => StoryController.instance.OnClickNewStory());
		Button(go, "Options", () => ChangeView(ViewController.instance.viewOptions));
		Button(go, "Login", () => ChangeView(ViewController.instance.viewLogin));
		return view;
	}

	static ViewChapters BuildChapters(GameObject canvas, GameObject prefabs)
	{
		var view = Child(canvas, "Chapters").AddComponent<ViewChapters>();
		view.chapterContainer = Child(view.gameObject, "List");
		// The chapter template has no listener. ViewChapters.Render adds one to each copy and
		// overwrites the copy's first Text, the "Label" child, with the chapter heading.
		view.chapterPrefab = ButtonObject(prefabs, "Chapter", null);
		Button(view.gameObject, "Back", OnBack);
		return view;
	}

	static ViewPassage BuildPassage(GameObject canvas, GameObject prefabs)
	{
		var view = Child(canvas, "Passage").AddComponent<ViewPassage>();
		var go = view.gameObject;
		// HostScreen leaves out an object whose CanvasGroup alpha is 0 or less, along with all its
		// children. Fading this group out therefore hides the whole passage from the printed
		// screen.
		go.AddComponent<CanvasGroup>();
		view.scrollView = Child(go, "Scroll");
		view.scrollView.AddComponent<ScrollRect>();
		view.page1 = Child(view.scrollView, "Page");
		view.page1.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 1800);

		view.tmpPrefab = Child(prefabs, "PassageText");
		view.tmpPrefab.AddComponent<TextMeshProUGUI>();

		var photo = Child(prefabs, "Photo");
		var photoHelper = photo.AddComponent<PassagePhotoHelper>();
		photoHelper.background = photo.AddComponent<Image>();
		photoHelper.photo = Child(photo, "Picture").AddComponent<Image>();
		photoHelper.paperClip = Child(photo, "PaperClip").AddComponent<Image>();
		view.imagePrefabs = new List<GameObject> { photo };

		view.selectPrefab = ButtonObject(prefabs, "Select", null);
		// Tick and the RISKY stamp start inactive. Copies of the template keep that state, so they
		// stay hidden until a script turns them on.
		Child(view.selectPrefab, "Tick").SetActive(false);
		Label(Child(view.selectPrefab, "Stamp"), "RISKY").gameObject.SetActive(false);
		view.buttonPrefab = ButtonObject(prefabs, "Link", null);
		view.buttonVictoryPrefab = ButtonObject(prefabs, "LinkVictory", null);
		view.buttonDeathPrefab = ButtonObject(prefabs, "LinkDeath", null);

		var reveal = ButtonObject(prefabs, "Reveal", null);
		reveal.AddComponent<Image>();
		reveal.AddComponent<LayoutElement>();
		reveal.AddComponent<AdjustImageSize>();
		var smudge = Child(reveal, "Smudge");
		smudge.AddComponent<Image>();
		smudge.AddComponent<RemoveInkSmudge>();
		Label(Child(reveal, "Text"), "(revealed)");
		// GetComponentInChildren reaches the "Label" child made by ButtonObject before the "Text"
		// child. So "Reveal" becomes "(smudged ink)" and "(revealed)" is kept, and a copy prints
		// as "(smudged ink) (revealed)" while both are active.
		reveal.GetComponentInChildren<Text>(true).text = "(smudged ink)";
		view.revealImagePrefab = reveal;

		view.animationPrefab = Child(prefabs, "Animation");
		view.animationPrefab.AddComponent<Animator>();
		view.animationPrefab.AddComponent<Image>();
		view.animationPrefab.AddComponent<LayoutElement>();
		view.animationPrefab.AddComponent<AdjustImageSize>();

		// A notice's printed label is gathered from its helper's TMP children, so a skill notice
		// prints as its SkillUp text.
		var skill = Notice(prefabs, "SkillNotice");
		var skillHelper = skill.AddComponent<PassageSkillHelper>();
		skillHelper.icon = skill.AddComponent<Image>();
		skillHelper.skillUpText = Tmp(skill, "SkillUp");
		skill.AddComponent<ApplySkillOnRender>();
		view.passageSkillPrefab = skill;

		// The damage notice prints its type text and then its value text, in child order.
		var damage = Notice(prefabs, "DamageNotice");
		var damageHelper = damage.AddComponent<PassageDamageHelper>();
		damageHelper.icon = damage.AddComponent<Image>();
		damageHelper.damageTypeText = Tmp(damage, "DamageType");
		damageHelper.damageValueText = Tmp(damage, "DamageValue");
		damage.AddComponent<ApplyDamageOnRender>();
		view.passageDamagePrefab = damage;

		var relation = Notice(prefabs, "RelationNotice");
		var relationHelper = relation.AddComponent<PassageRelationHelper>();
		relationHelper.portrait = relation.AddComponent<Image>();
		relationHelper.flavour = Tmp(relation, "Flavour");
		relation.AddComponent<ApplyRelationOnRender>();
		view.passageRelationPrefab = relation;

		view.passageSoundPrefab = Child(prefabs, "Sound");
		view.passageSoundPrefab.AddComponent<AudioSource>();
		return view;
	}

	static ViewEndScreen BuildEndScreen(GameObject canvas)
	{
		var view = Child(canvas, "EndScreen").AddComponent<ViewEndScreen>();
		var go = view.gameObject;
		// Empty texts print nothing in HostScreen until ViewEndScreen.Render fills them.
		view.title = Label(Child(go, "Title"), "");
		view.chapterTitle = Label(Child(go, "Chapter"), "");
		view.endings = Label(Child(go, "Endings"), "");
		Button(go, "Chapters", () => StoryController.instance.OnClickNewStory());
		Button(go, "Menu", () => ChangeView(ViewController.instance.viewMenuStart));
		return view;
	}

	static ViewLogin BuildLogin(GameObject canvas)
	{
		var view = Child(canvas, "Login").AddComponent<ViewLogin>();
		var go = view.gameObject;
		view.emailInput = Input(go, "Email");
		view.passwordInput = Input(go, "Password");
		// No listener is added here, because ViewLogin.Enter adds OnClickLogin on each visit and
		// Exit removes it.
		view.loginButton = Button(go, "Log in", null);
		view.errorMessage = Label(Child(go, "Error"), "");
		Button(go, "Register", () => ChangeView(ViewController.instance.viewRegister));
		Button(go, "Forgot password", () => ChangeView(ViewController.instance.viewResetPassword));
		Button(go, "Back", OnBack);
		return view;
	}

	static ViewRegister BuildRegister(GameObject canvas)
	{
		var view = Child(canvas, "Register").AddComponent<ViewRegister>();
		var go = view.gameObject;
		view.emailInput = Input(go, "Email");
		view.passwordInput = Input(go, "Password");
		view.confirmPasswordInput = Input(go, "Confirm password");
		// The drop-downs start with no options. Until something fills them, HostScreen prints each
		// one with an empty value and "(options 0..-1)".
		view.languageDropdown = Dropdown(go, "Language");
		view.countryDropdown = Dropdown(go, "Country");
		view.yearDropdown = Dropdown(go, "Year");
		view.monthDropdown = Dropdown(go, "Month");
		view.dayDropdown = Dropdown(go, "Day");
		// Each list is newline-separated, and each code list is in the same order as its display
		// list: en with English, GB with United Kingdom.
		view.csvLanguageCodes = "en\nsv";
		view.csvLanguageLocale = "English\nSvenska";
		view.csvCountryCodes = "GB\nSE";
		view.csvCountryLocale = "United Kingdom\nSweden";
		view.registerButton = Button(go, "Register", null);
		view.errorMessage = Label(Child(go, "Error"), "");
		Button(go, "Back", OnBack);
		return view;
	}

	static ViewResetPassword BuildResetPassword(GameObject canvas)
	{
		var view = Child(canvas, "ResetPassword").AddComponent<ViewResetPassword>();
		view.email = Input(view.gameObject, "Email");
		view.button = Button(view.gameObject, "Reset password", null);
		Button(view.gameObject, "Back", OnBack);
		return view;
	}

	static ViewSkills BuildSkills(GameObject canvas, GameObject prefabs)
	{
		var view = Child(canvas, "Skills").AddComponent<ViewSkills>();
		view.skillContainer = Child(view.gameObject, "List");
		// Skills and relations share the BarRow template with a SkillBarHelper; only the template
		// name differs.
		view.skillPrefab = BarRow(prefabs, "SkillRow");
		Button(view.gameObject, "Back", OnBack);
		return view;
	}

	static ViewRelations BuildRelations(GameObject canvas, GameObject prefabs)
	{
		var view = Child(canvas, "Relations").AddComponent<ViewRelations>();
		view.relationContainer = Child(view.gameObject, "List");
		view.relationPrefab = BarRow(prefabs, "RelationRow");
		Button(view.gameObject, "Back", OnBack);
		return view;
	}

	static ViewPlane BuildPlane(GameObject canvas)
	{
		var view = Child(canvas, "Plane").AddComponent<ViewPlane>();
		var go = view.gameObject;
		view.title = Tmp(go, "Title");
		view.description = Label(Child(go, "Description"), "");
		// Five colours step from red (1,0,0) through orange, yellow and yellow-green to green
		// (0,1,0).
		view.dmgColors = new List<Color> { new Color(1f, 0f, 0f), new Color(1f, 0.5f, 0f), new Color(1f, 1f, 0f), new Color(0.5f, 1f, 0f), new Color(0f, 1f, 0f) };
		view.planeIdVar = "$plane";
		view.planeNameVar = "$plane_name";
		view.planeDescriptionVar = "$plane_description";
		// The damage images are later siblings of Base, so the UI draws them over the plane.
		view.plane = Child(go, "Base").AddComponent<Image>();
		view.dmgLeftWing = Child(go, "LeftWing").AddComponent<Image>();
		view.dmgRightWing = Child(go, "RightWing").AddComponent<Image>();
		view.dmgEngine = Child(go, "Engine").AddComponent<Image>();
		view.dmgTail = Child(go, "Tail").AddComponent<Image>();
		view.dmgCockpit = Child(go, "Cockpit").AddComponent<Image>();
		Button(go, "Back", OnBack);
		return view;
	}

	static void BuildOptions(ViewController views, GameController game, SoundController sound, FontController font)
	{
		var go = views.viewOptions.gameObject;
		// The volume and font size sliders run from 0 to 1 and pass the new value to the
		// controllers' handlers.
		sound.masterVolumeSlider = Slider(go, "Master volume", 0, 1, sound.OnChangeMasterVolume);
		sound.musicVolumeSlider = Slider(go, "Music volume", 0, 1, sound.OnChangeMusicVolume);
		sound.effectVolumeSlider = Slider(go, "Effect volume", 0, 1, sound.OnChangeEffectVolume);
		font.fontSizeSlider = Slider(go, "Font size", 0, 1, font.OnChangeFontSize);
		// Font builds each asset in code with only its name set. The first one, Serif, is the
		// starting font.
		font.fonts = new List<TMP_FontAsset> { Font("Serif"), Font("Sans") };
		font.font = font.fonts[0];
		font.fontTypeDropdown = Dropdown(go, "Font");
		// Options are added in the order of font.fonts, and the drop-down starts at index 0. So
		// the index OnChangeFontFamily receives picks the font at that position: 0 for Serif, 1
		// for Sans.
		foreach (var f in font.fonts)
			font.fontTypeDropdown.options.Add(new Dropdown.OptionData(f.fontInfo.Name));
		font.fontTypeDropdown.onValueChanged.AddListener(font.OnChangeFontFamily);
		game.qualitySlider = Slider(go, "Quality", 0, 5, game.SetQualityLevel);

		// The audio sources hang under Managers, outside the Canvas, and print nothing.
		var sources = Child(sound.gameObject, "Audio");
		sound.music = sources.AddComponent<AudioSource>();
		sound.click1 = Child(sources, "Click").AddComponent<AudioSource>();
		// This is a clip of 1 sample on 1 channel at 44100 Hz, not streamed, so it lasts 1/44100
		// of a second.
		sound.click1.clip = AudioClip.Create("click", 1, 1, 44100, false);
		sound.effect = Child(sources, "Effect").AddComponent<AudioSource>();
		sound.effectLoop = Child(sources, "EffectLoop").AddComponent<AudioSource>();

		Button(go, "Support", game.OpenSupportUrl);
		Button(go, "Facebook", game.OpenFacebookUrl);
		Button(go, "Twitter", game.OpenTwitterUrl);
		Button(go, "Forum", game.OpenForumUrl);
		Button(go, "Google", game.OpenGoogleUrl);
		Button(go, "Restore purchases", () => StoreController.instance.Restore());
		Button(go, "Purchases", () => ChangeView(ViewController.instance.viewInventory));
		Button(go, "Back", OnBack);
	}

	static void BuildLoadingScreen(GameObject canvas, LoadingScreenController loading)
	{
		// Dropping this CanvasGroup's alpha to 0 removes the loading screen and its title from the
		// printed screen.
		loading.loadingScreen = Child(canvas, "LoadingScreen");
		loading.loadingScreen.AddComponent<CanvasGroup>();
		loading.titleText = Tmp(loading.loadingScreen, "Title");
	}

	static void BuildPassageMenu(GameObject canvas, ViewController views)
	{
		// The menu is a child of the passage view, so it shows and hides with that view and is
		// printed inside it.
		var menu = Child(views.viewPassage.gameObject, "PassageMenu");
		menu.AddComponent<PassageMenuController>();
		Button(menu, "Skills", () => ChangeView(ViewController.instance.viewSkills));
		Button(menu, "Relations", () => ChangeView(ViewController.instance.viewRelations));
		Button(menu, "Plane", () => ChangeView(ViewController.instance.viewPlane));
		Button(menu, "Menu", () => ChangeView(ViewController.instance.viewMenuStart));
	}

	static void BuildNewsFeed(GameObject canvas)
	{
		var feed = Child(canvas, "NewsFeed");
		var news = feed.AddComponent<NewsFeedController>();
		// The feed text is the news button's own Label, so the feed's message prints as that
		// button's label.
		news.newsButton = ButtonObject(feed, "News", null).GetComponent<Button>();
		news.feedText = news.newsButton.GetComponentInChildren<Text>(true);
		news.toggleButton = Button(feed, "Toggle news", null);
	}

	static void BuildModal(GameObject canvas)
	{
		// The Modal object stays active; only its Dialog child is switched on and off, by
		// CreateDialog and by the two buttons.
		var modal = Child(canvas, "Modal").AddComponent<ModalController>();
		modal.dialog = Child(modal.gameObject, "Dialog");
		modal.title = Label(Child(modal.dialog, "Title"), "");
		modal.message = Label(Child(modal.dialog, "Message"), "");
		modal.closeButton = Button(modal.dialog, "Close", null);
		modal.confirmButton = Button(modal.dialog, "Confirm", null);
		// confirmLabel is the Confirm button's Label, so the confirm text given to CreateDialog
		// becomes that button's printed label.
		modal.confirmLabel = modal.confirmButton.GetComponentInChildren<Text>(true);
		modal.dialog.SetActive(false);
	}

	// A skill or relation bar: helper texts and images, and a drop-down toggled by its own button.
	static GameObject BarRow(GameObject prefabs, string name)
	{
		var row = Child(prefabs, name);
		var helper = row.AddComponent<SkillBarHelper>();
		helper.full_name = Label(Child(row, "Name"), "");
		helper.short_description = Label(Child(row, "Short"), "");
		helper.image = Child(row, "Icon").AddComponent<Image>();
		helper.barFill = Child(row, "Bar").AddComponent<Image>();
		helper.sightedFill = Child(row, "Sighted").AddComponent<Image>();
		helper.dropDownButton = Button(row, "More", helper.ToggleDropDown);
		helper.dropDown = Child(row, "DropDown");
		helper.description = Label(Child(helper.dropDown, "Description"), "");
		// The drop-down part starts hidden, and HostScreen skips it and its description until it
		// is toggled on.
		helper.dropDown.SetActive(false);
		helper.sightedColorPositive = new Color(0f, 1f, 0f);
		helper.sightedColorNegative = new Color(1f, 0f, 0f);
		return row;
	}

	static TMP_FontAsset Font(string name)
	{
		var font = new TMP_FontAsset();
		// Only the face name is set, and that name is what the font drop-down lists.
		font.fontInfo.Name = name;
		return font;
	}

	static void OnBack()
	{
		// The call is forwarded to the static instance at click time, so listeners made before
		// activation still reach the live controller.
		ViewController.instance.OnBack();
	}

	static void ChangeView(View view)
	{
		ViewController.instance.ChangeView(view);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		// Passing false keeps the local position, rotation and scale rather than adjusting them to
		// preserve the world position.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static Text Label(GameObject go, string text)
	{
		var label = go.AddComponent<Text>();
		label.text = text;
		return label;
	}

	static TextMeshProUGUI Tmp(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<TextMeshProUGUI>();
	}

	static GameObject ButtonObject(GameObject parent, string label, UnityEngine.Events.UnityAction onClick)
	{
		// The label child is always named "Label" and shows the button's name. A null onClick
		// leaves the button for a view to wire.
		var go = Child(parent, label);
		var button = go.AddComponent<Button>();
		Label(Child(go, "Label"), label);
		if (onClick != null)
			button.onClick.AddListener(onClick);
		return go;
	}

	// A notice is a button without a label of its own: its helper's texts say what it is.
	static GameObject Notice(GameObject prefabs, string name)
	{
		var go = Child(prefabs, name);
		// The Button makes HostScreen number this notice as a control whose label joins its
		// children's texts.
		go.AddComponent<Button>();
		return go;
	}

	static Button Button(GameObject parent, string label, UnityEngine.Events.UnityAction onClick)
	{
		return ButtonObject(parent, label, onClick).GetComponent<Button>();
	}

	static InputField Input(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<InputField>();
	}

	static Dropdown Dropdown(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<Dropdown>();
	}

	static Slider Slider(GameObject parent, string name, float min, float max, UnityEngine.Events.UnityAction<float> onChange)
	{
		var slider = Child(parent, name).AddComponent<Slider>();
		// The bounds are set before the listener is attached, so any clamping they cause does not
		// call onChange.
		slider.minValue = min;
		slider.maxValue = max;
		slider.onValueChanged.AddListener(onChange);
		return slider;
	}
}

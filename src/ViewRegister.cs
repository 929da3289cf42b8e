/*
 * Builds and checks a sign-up form. Start fills the language, country and birth-date dropdowns and
 * connects every control to a handler. OnClickRegister reads the form, runs the validators in a
 * fixed order and stops at the first failure with one message. A valid form goes out as JSON
 * through Pops.Register; on success, RegisterSuccessful logs in with the same email and password,
 * and OnSuccessLogin stores the email and hands control to GameController. Controls are locked
 * while a request runs and are unlocked only by an error callback or by Enter, which also clears
 * the fields and resets each dropdown to its first option.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ViewRegister : View
{
    public InputField emailInput;
    public InputField passwordInput;
    public InputField confirmPasswordInput;

    public Dropdown languageDropdown;
    public Dropdown countryDropdown;

    public Dropdown yearDropdown;
    public Dropdown monthDropdown;
    public Dropdown dayDropdown;

    public Button registerButton;
    public Text errorMessage;

    /// <summary>
    /// These arrays run parallel to the dropdowns: entry i of a codes array is the value sent for
    /// option i, and the matching locales entry is the text shown for it.
    /// </summary>
    string[] languageCodes;
    string[] languageLocales;
    string[] countryCodes;
    string[] countryLocales;

    /// <summary>
    /// Each line holds one entry, and each codes list must have the same line count and order as
    /// its locale list.
    /// </summary>
    [Multiline]
    public string csvLanguageCodes = string.Empty;
    [Multiline]
    public string csvLanguageLocale = string.Empty;
    [Multiline]
    public string csvCountryCodes = string.Empty;
    [Multiline]
    public string csvCountryLocale = string.Empty;

    /// <summary>
    /// Minimum age in years; ValidateBirthDate requires the birth date plus this many years to fall
    /// before now.
    /// </summary>
    public int validAge = 13;

    void Start()
    {
        // Prepending "Language" makes index 0 of each array a placeholder, so dropdown index 0
        // maps to it and ValidateLanguage rejects it. Codes and locales must keep the same line
        // order so a dropdown index picks the matching code. Blank lines are dropped by the split
        // from codes and locales alike, so they stay aligned.
        languageCodes = Regex.Split("Language\n" + csvLanguageCodes, "\n\\s*");
        languageLocales = Regex.Split("Language\n" + csvLanguageLocale, "\n\\s*");
        countryCodes = Regex.Split("Country\n" + csvCountryCodes, "\n\\s*");
        countryLocales = Regex.Split("Country\n" + csvCountryLocale, "\n\\s*");

        // A blank line left at the very end (a trailing line break) adds no option.
        for (int i = 0; i < languageLocales.Length; i++)
        {
            var line = languageLocales[i];

            if (string.IsNullOrEmpty(line.Trim()))
            {
                continue;
            }

            // Options are added after whatever the dropdown already holds, so it must start empty
            // for option i to line up with languageCodes[i]; the same holds for countries below.
            this.languageDropdown.options.Add(new Dropdown.OptionData(line));
        }

        for (int i = 0; i < countryLocales.Length; i++)
        {
            var line = countryLocales[i];

            if (string.IsNullOrEmpty(line.Trim()))
            {
                continue;
            }

            this.countryDropdown.options.Add(new Dropdown.OptionData(line));
        }

        // If the current year is Y, the options run from 1900 to Y-1. Option 0 (1900) is refused
        // by ValidateYear, so it acts as the unselected state that Enter resets to.
        for (int i = 1900; i < DateTime.Today.Year; i++)
        {
            this.yearDropdown.options.Add(new Dropdown.OptionData(i.ToString()));
        }

        for (int i = 1; i <= 12; i++)
        {
            // The fixed date only supplies month i for formatting; MMMM gives the full month name
            // in the current culture, and option index i-1 holds month i.
            var month = new DateTime(1983, i, 15);
            this.monthDropdown.options.Add(new Dropdown.OptionData(month.ToString("MMMM")));
        }

        // All months offer 31 days; a day past the chosen month's end (31 April) is refused with
        // the day message before the date is built.
        for (int i = 1; i <= 31; i++)
        {
            this.dayDropdown.options.Add(new Dropdown.OptionData(i.ToString()));
        }

        // Listeners are added once in Start rather than in Enter, so showing the view again does
        // not stack handlers.
        this.emailInput.onValueChanged.AddListener(this.OnChangeEmail);
        this.passwordInput.onValueChanged.AddListener(this.OnChangePassword);
        this.confirmPasswordInput.onValueChanged.AddListener(this.OnChangeConfirmPassword);

        this.languageDropdown.onValueChanged.AddListener(this.OnChangeLanguage);
        this.countryDropdown.onValueChanged.AddListener(this.OnChangeCountry);
        
        this.yearDropdown.onValueChanged.AddListener(this.OnChangeYear);
        this.monthDropdown.onValueChanged.AddListener(this.OnChangeMonth);
        this.dayDropdown.onValueChanged.AddListener(this.OnChangeDay);

        this.registerButton.onClick.AddListener(this.OnClickRegister);
    }

    /// <summary>
    /// The change handlers only log; nothing is validated until the register button is clicked.
    /// </summary>
    void OnChangeEmail(string text)
    {
        Debug.Log(text);
    }

    void OnChangePassword(string text)
    {
    }

    void OnChangeConfirmPassword(string text)
    {
    }

    void OnChangeLanguage(int index)
    {
        Debug.Log(this.languageDropdown.options[index].text);
    }

    void OnChangeCountry(int index)
    {
        Debug.Log(this.countryDropdown.options[index].text);
    }

    void OnChangeYear(int index)
    {
        Debug.Log(this.yearDropdown.options[index].text);
    }

    void OnChangeMonth(int index)
    {
        Debug.Log(this.monthDropdown.options[index].text);
    }

    void OnChangeDay(int index)
    {
        Debug.Log(this.dayDropdown.options[index].text);
    }

    void OnClickRegister()
    {
        // Cleared first so a message from an earlier click does not linger; each failing check
        // below appends exactly one message and returns.
        this.errorMessage.text = string.Empty;

        // Verify the user input
        var email = this.emailInput.text;
        var password = this.passwordInput.text;
        var confirmPassword = this.confirmPasswordInput.text;

        // Dropdown values index straight into the code arrays, so index 0 yields the placeholder
        // strings Country and Language, which the validators reject.
        var country = this.countryCodes[this.countryDropdown.value];
        var language = this.languageCodes[this.languageDropdown.value];

        var year = this.yearDropdown.options[this.yearDropdown.value].text;
        // The option index is zero-based, so January (index 0) is month 1.
        var month = this.monthDropdown.value + 1;
        var day = this.dayDropdown.options[this.dayDropdown.value].text;

        if (!ValidateEmail(email))
        {
            this.errorMessage.text += "Email is invalid.";
            return;
        }

        if (!ValidatePassword(password))
        {
            this.errorMessage.text += "Password is invalid.";
            return;
        }

        if (!ValidatePasswordMatch(password, confirmPassword))
        {
            this.errorMessage.text += "Password doesn't match.";
            return;
        }

        if (!ValidateCountry(country))
        {
            this.errorMessage.text += "Please select a country.";
            return;
        }

        if (!ValidateLanguage(language)) 
        {
            this.errorMessage.text += "Please select a language.";
            return;
        }

        if (!ValidateYear(year))
        {
            this.errorMessage.text += "Please select year.";
            return;
        }

        if (!ValidateMonth(month)) 
        {
            this.errorMessage.text += "Please select month.";
            return;
        }

        // Short-circuiting keeps Convert.ToInt32 away from an unparsable day, and the year was
        // already validated above. For example, day 29 of February passes for 2000 (29 days) but
        // is refused for 2001 (28 days).
        if (!ValidateDay(day) || Convert.ToInt32(day) > DateTime.DaysInMonth(Convert.ToInt32(year), month))
        {
            this.errorMessage.text += "Please select day.";
            return;
        }

        // Year, month and day are all known to be in range here, so this constructor cannot throw.
        var birthDate = new DateTime(Convert.ToInt32(year), month, Convert.ToInt32(day));
        if (!ValidateBirthDate(birthDate))
        {
            this.errorMessage.text += "Birth date is invalid.";
            return;
        }

        // The form is locked before sending so repeated clicks cannot start a second request; only
        // the failure callbacks unlock it.
        SetInteractable(false);

        // Payload shape: email and password at the top level, with the language code, country code
        // and date as yyyy-MM-dd nested under details.
        var registerData = new JSONObject();
        registerData.AddField("email", email);
        registerData.AddField("password", password);

        var registerDetails = new JSONObject();
        registerDetails.AddField("language", language);
        registerDetails.AddField("country", country);
        registerDetails.AddField("dateOfBirth", birthDate.ToString("yyyy-MM-dd"));

        registerData.AddField("details", registerDetails);

        Pops.instance.PostTelemetry("create_account_clicked");

        Pops.instance.Register(registerData, (response) =>
        {
            RegisterSuccessful(response);
        }, (response) =>
        {
            this.errorMessage.text = response.GetField("result").str;
            SetInteractable(true);
        });
    }

    void RegisterSuccessful(JSONObject response)
    {
        // Logs in with the field contents, which cannot have changed while the form was locked.
        Pops.instance.Login(this.emailInput.text, this.passwordInput.text, (successResponse) =>
        {
            OnSuccessLogin();
        }, (errorResponse) =>
        {
            this.errorMessage.text = errorResponse.GetField("result").str;
            SetInteractable(true);
        });
    }

    void OnSuccessLogin()
    {
        // The email is stored under the key email, and prefs are saved before control leaves the
        // view.
        PlayerPrefs.SetString("email", this.emailInput.text);
        PlayerPrefs.Save();

        Pops.instance.PostTelemetry("create_account");
        Pops.instance.PostTelemetry("create_account_login");

        Debug.Log("OnSuccessLogin()");
        GameController.instance.InitAfterLogin();
    }

    /// <summary>
    /// View life cycle
    /// </summary>

    void Update()
    {

    }

    /// <summary>
    /// Resets the form each time the view is shown: fields are emptied, every dropdown returns to
    /// option 0 and the controls are unlocked.
    /// </summary>
    public override void Enter()
    {
        this.emailInput.text = string.Empty;
        this.passwordInput.text = string.Empty;
        this.confirmPasswordInput.text = string.Empty;

        this.SetInteractable(true);

        this.languageDropdown.value = 0;
        this.countryDropdown.value = 0;

        this.yearDropdown.value = 0;
        this.monthDropdown.value = 0;
        this.dayDropdown.value = 0;

        this.SetActive(true);

        StartCoroutine(WaitForAnimation(animationEnter));
    }

    public override void Exit()
    {
        StartCoroutine(WaitForAnimation(animationExit, true));
    }

    void SetInteractable(bool value)
    {
        this.registerButton.interactable = value;

        this.emailInput.interactable = value;
        this.passwordInput.interactable = value;
        this.confirmPasswordInput.interactable = value;

        this.countryDropdown.interactable = value;
        this.languageDropdown.interactable = value;

        this.yearDropdown.interactable = value;
        this.monthDropdown.interactable = value;
        this.dayDropdown.interactable = value;
    }

    public override void SetActive(bool value)
    {
        this.gameObject.SetActive(value);
    }

    /// <summary>
    /// Validators
    /// </summary>

    bool ValidateEmail(string email)
    {
        return Regex.Match(email, @"^.+@.+\..+$").Success;
    }

    bool ValidatePassword(string password)
    {
        // Requires at least six characters and rejects the exact word password.
        return password.Length >= 6 && password != "password";
    }

    bool ValidatePasswordMatch(string password, string passwordConfirm)
    {
        return password == passwordConfirm;
    }

    bool ValidateCountry(string country)
    {
        return country != "Country";
    }

    bool ValidateLanguage(string language)
    {
        return language != "Language";
    }

    bool ValidateYear(string year)
    {
        int result;
        bool isNumerical = int.TryParse(year, out result);
        int now = DateTime.Now.Year;

        // Both bounds are strict, so 1900 and the current year fail; this matches the dropdown
        // range except for its first option.
        return isNumerical && (result > 1900 && result < now);
    }

    bool ValidateMonth(int month)
    {
        return month > 0 && month < 13;
    }

    bool ValidateDay(string day)
    {
        int dateResult;
        bool isDateNumerical = int.TryParse(day, out dateResult);
        // Accepts 1 to 31; whether the day exists in its month is checked separately in
        // OnClickRegister.
        return isDateNumerical && (dateResult > 0 && dateResult < 32);
    }

    bool ValidateBirthDate(DateTime birthDate)
    {
        // With validAge 13, a birth date exactly 13 years ago today becomes today at midnight,
        // which is earlier than Now, so it passes.
        var validDate = birthDate.AddYears(validAge);
        return validDate < DateTime.Now;
    }
}

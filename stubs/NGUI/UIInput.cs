// Stand-in for NGUI: UIInput, a text field; typed text is validated, a change runs onChange and Submit runs onSubmit (UIInput.current set).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	public enum Validation
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		Username,
		Name,
		Filename,
	}

	public enum KeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7,
	}

	public enum OnReturnKey
	{
		Default,
		Submit,
		NewLine,
	}

	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose event list is running.</summary>
	public static UIInput current;
	/// <summary>The input that has the focus.</summary>
	public static UIInput selection;

	/// <summary>Shows the value, or the default text when the value is empty.</summary>
	public UILabel label;
	public InputType inputType = InputType.Standard;
	public OnReturnKey onReturnKey = OnReturnKey.Default;
	public KeyboardType keyboardType = KeyboardType.Default;
	public bool hideInput = false;
	public Validation validation = Validation.None;
	/// <summary>0 for no limit.</summary>
	public int characterLimit = 0;
	public string savedAs;
	public Color activeTextColor = Color.white;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue;
	[System.NonSerialized] protected string mDefaultText = "";

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue ?? ""; }
		set { Set(value, true); }
	}

	public bool isSelected
	{
		get { return selection == this; }
		// NGUI selects an input through UICamera.selectedObject. This stub keeps its own static
		// selection and sends OnSelect itself, so UICamera.selectedObject stays as it was.
		set
		{
			if (value == isSelected) return;
			if (value)
			{
				if (selection != null) selection.isSelected = false;
				selection = this;
				SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				selection = null;
				SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected void Set(string value, bool notify)
	{
		if (value == null) value = "";
		value = value.Replace("\\n", "\n");
		if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
		if (mValue == value) return;
		mValue = value;
		// For an empty value this stub stores an empty string, whereas NGUI deletes the saved key.
		if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, mValue);
		UpdateLabel();
		if (notify) ExecuteOnChange();
	}

	/// <summary>Types the text at the end of the value, as a keyboard would, with validation and the character limit.</summary>
	public void Insert(string text)
	{
		// NGUI inserts at the caret and replaces any selected text, but this stub always appends.
		StringBuilder sb = new StringBuilder(value);
		foreach (char c in text)
		{
			if (characterLimit > 0 && sb.Length >= characterLimit) break;
			char ch = c;
			if (onValidate != null) ch = onValidate(sb.ToString(), sb.Length, ch);
			else if (validation != Validation.None) ch = Validate(sb.ToString(), sb.Length, ch);
			if (ch != 0) sb.Append(ch);
		}
		value = sb.ToString();
	}

	/// <summary>The character as it may be added at that place, or 0 if it may not.</summary>
	protected char Validate(string text, int pos, char ch)
	{
		switch (validation)
		{
			case Validation.Integer:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
				return (char)0;
			case Validation.Float:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
				if (ch == '.' && text.IndexOf('.') < 0) return ch;
				return (char)0;
			case Validation.Alphanumeric:
				return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
			case Validation.Username:
				if (ch >= 'A' && ch <= 'Z') return (char)(ch - 'A' + 'a');
				return (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : (char)0;
			case Validation.Name:
				if (char.IsLetter(ch))
				{
					char prev = pos > 0 ? text[pos - 1] : ' ';
					return prev == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
				}
				if (ch == ' ' && pos > 0 && text[pos - 1] != ' ') return ch;
				if (ch == '\'' && pos > 0 && text.IndexOf('\'') < 0) return ch;
				return (char)0;
			case Validation.Filename:
				return "/\\:*?\"<>|".IndexOf(ch) >= 0 ? (char)0 : ch;
		}
		return ch;
	}

	/// <summary>Runs onSubmit (as the return key does).</summary>
	public void Submit()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onSubmit);
		}
		finally
		{
			current = null;
		}
	}

	protected void ExecuteOnChange()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}

	public void RemoveFocus()
	{
		isSelected = false;
	}

	public void UpdateLabel()
	{
		if (label == null) return;
		string v = value;
		// This stub never recolours the label and never shows a caret, whereas NGUI switches
		// between the default text colour and activeTextColor.
		if (string.IsNullOrEmpty(v)) label.text = mDefaultText;
		else if (inputType == InputType.Password || hideInput) label.text = new string('*', v.Length);
		else label.text = v;
	}

	protected virtual void Awake()
	{
		if (label != null && string.IsNullOrEmpty(mDefaultText)) mDefaultText = label.text;
	}

	protected virtual void Start()
	{
		if (!string.IsNullOrEmpty(savedAs) && PlayerPrefs.HasKey(savedAs)) Set(PlayerPrefs.GetString(savedAs), false);
		UpdateLabel();
	}

	protected virtual void OnDisable()
	{
		if (isSelected) isSelected = false;
	}
}

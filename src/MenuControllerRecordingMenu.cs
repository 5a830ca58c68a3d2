using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Slides up from the bottom when the record toggle is switched on. It drives TrackManager and
/// shows the running statistics of the track being recorded.
/// </summary>
public class MenuControllerRecordingMenu : MenuController
{
	[Header("RecordingMenu")]
	public GameObject buttonStartGO;
	public GameObject buttonPauseGO;
	public GameObject buttonResumeGO;
	public GameObject buttonSaveGO;
	public GameObject buttonDiscardGO;
	public UILabel labelStatus;
	public UIInput inputTrackName;
	public TrackInfoLabels trackInfoLabels;
	/// <summary>
	/// Seconds between two refreshes of the statistics while the menu shows.
	/// </summary>
	public float labelsUpdateInterval = 1f;

	private float timeSinceLabelsUpdate;

	protected static MenuControllerRecordingMenu _instance;

	public static MenuControllerRecordingMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerRecordingMenu)GameObject.FindObjectOfType(typeof(MenuControllerRecordingMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerRecordingMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	static TrackManager Tracks
	{
		get { return Terrascope.Instance != null ? Terrascope.Instance.TrackManager : null; }
	}

	/// <summary>
	/// True from the start of a recording until it is saved or discarded, paused or not.
	/// </summary>
	public bool isRecording
	{
		get { return Tracks != null && Tracks.CurrentTrack != null; }
	}

	public override void Awake()
	{
		base.Awake();
		MainMenuPanelGO.SetActive(false);
	}

	/// <summary>
	/// Called right after the menu scrolls in: puts the buttons and labels in the state of the
	/// recording.
	/// </summary>
	public void OnShowRecordMenuToggled()
	{
		if (inputTrackName != null && !isRecording)
		{
			inputTrackName.value = string.Empty;
		}
		RefreshState();
	}

	public void OnButtonStartPress()
	{
		if (Tracks == null)
			return;
		if (!Tracks.StartRecording())
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.GPSServiceInitializationErrorTitle, LocalizationUtils.GPSNotRunningErrorMessageText);
		}
		RefreshState();
	}

	public void OnButtonPausePress()
	{
		if (Tracks == null)
			return;
		Tracks.PauseRecording();
		RefreshState();
	}

	public void OnButtonResumePress()
	{
		if (Tracks == null)
			return;
		Tracks.ResumeRecording();
		RefreshState();
	}

	/// <summary>
	/// Saves under the typed name, or the next "my track" name, made unique; the saved track is
	/// then shown on the map and in the tracks list.
	/// </summary>
	public void OnButtonSavePress()
	{
		if (!isRecording)
			return;
		string name = inputTrackName != null ? inputTrackName.value : null;
		string saved = Save(name);
		if (saved != null)
		{
			MonoBehaviourSingleton<UIStatusMessageController>.Instance.ShowMessage("track", LocalizationUtils.MessageTrackSaved(saved), false);
		}
		RefreshState();
		CloseMenu();
	}

	public void OnButtonDiscardPress()
	{
		if (!isRecording)
			return;
		Tracks.DiscardRecording();
		RefreshState();
		CloseMenu();
	}

	/// <summary>
	/// Saves a recording that is still running (on leaving the map, quitting or turning GPS off).
	/// Returns the name it was saved under, or an empty string when nothing was saved.
	/// </summary>
	public string SaveRecordingIfNeeded()
	{
		if (!isRecording)
			return string.Empty;
		string saved = Save(null);
		RefreshState();
		return saved ?? string.Empty;
	}

	/// <summary>
	/// Returns null when the track had too few points to be saved; it is then discarded.
	/// </summary>
	string Save(string name)
	{
		if (Tracks.CurrentTrack.Track.Points.Count < 2)
		{
			Tracks.DiscardRecording();
			return null;
		}
		if (string.IsNullOrEmpty(name))
		{
			name = Tracks.GetName();
		}
		name = Tracks.GetValidName(name);
		Tracks.SaveRecording(name);
		return name;
	}

	void CloseMenu()
	{
		if (myToggle != null)
		{
			myToggle.value = false;
		}
		if (IsShowing())
		{
			ScrollOutToBottom(true);
		}
	}

	void RefreshState()
	{
		bool session = isRecording;
		bool running = Tracks != null && Tracks.IsRecording;
		SetActive(buttonStartGO, !session);
		SetActive(buttonPauseGO, session && running);
		SetActive(buttonResumeGO, session && !running);
		SetActive(buttonSaveGO, session);
		SetActive(buttonDiscardGO, session);
		if (labelStatus != null)
		{
			labelStatus.text = !session ? LocalizationUtils.LabelRecording
				: running ? LocalizationUtils.LabelRecordingNow : LocalizationUtils.LabelRecordingPaused;
		}
		UpdateLabels();
	}

	static void SetActive(GameObject go, bool active)
	{
		if (go)
			go.SetActive(active);
	}

	void UpdateLabels()
	{
		timeSinceLabelsUpdate = 0;
		if (trackInfoLabels != null && isRecording && Tracks.CurrentTrack.Track.Points.Count > 1)
		{
			trackInfoLabels.SetLabels(Tracks.CurrentTrack.Track);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (IsShowing() && isRecording)
		{
			timeSinceLabelsUpdate += Time.deltaTime;
			if (timeSinceLabelsUpdate >= labelsUpdateInterval)
			{
				UpdateLabels();
			}
		}
	}
}

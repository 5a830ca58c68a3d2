/*
 * Lets the user build, save and replay camera routes for the selected area. Records are read from
 * the JSON files in the area's Records folder the first time record mode is toggled. They are then
 * edited in memory through the record and checkpoint lists, and written back only when Save is
 * clicked. The selected record and checkpoint fields drive the edit buttons, and picking a
 * checkpoint moves the camera's parent to it. While playing, Update feeds elapsed seconds to the
 * SnakeTracker each frame and moves the camera's parent along the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LitJson;
using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Records and plays back a route of 
/// saved camera positions and rotations.
/// </summary>
public class Recorder : MonoBehaviourSingleton<Recorder> {
    // Inspector fields:
    public GameObject PopupPrefab;
    public Transform PopupParent;
    public UIToggle RecordModeToggle;
    public GameObject MenuContainer;
    public GameObject UIContainer;
    public UIPopupList RecordList;
    public UIScrollablePopupList CheckpointList;
    public UIButton SaveButton;
    public UIButton NewRecordButton;
    public UIButton PlayButton;
    public UIButton NewButton;
    public UIButton DeleteButton;
    public UIButton UpdateButton;
    public GameObject SelectedObjectPanel;
    public GameObject LoadingScreen;
    public UILabel LoadingScreenLabel;
    public UILabel DurationLabel;
    public UILabel NameLabel;


    // Self:
    List<Record> records;
    /// <summary>
    /// These are the currently selected record and checkpoint. OnRecordListChanged resets the
    /// checkpoint, and the New, Update, Delete and Play handlers act on these two fields.
    /// </summary>
    Record record;
    Checkpoint checkpoint;
    /// <summary>
    /// Play state, plus the Time.time value treated as elapsed time zero; that value may be shifted
    /// back so playback can start mid-route.
    /// </summary>
    bool play;
    float playStartTime;

    /// <summary>
    /// The folder is created on access if it is missing, so both Load and OnSaveClick can write to
    /// or list it directly.
    /// </summary>
    string RecordFolder {
        get {
            var path = Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(),"Records");
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    /// <summary>
    /// Poses are read from and applied to the main camera's parent, not to the camera itself.
    /// </summary>
    Transform Transform {
        get { return Camera.main.transform.parent.transform; }
    }


    void Start() {
        // All these panels start hidden; EnableUI shows the container, and later selections reveal
        // the rest.
        SetActive(false, UIContainer, LoadingScreen, MenuContainer, CheckpointList.gameObject, NewButton.gameObject, SelectedObjectPanel);

        EventDelegate.Add(RecordModeToggle.onChange, OnRecordModeChanged);
        EventDelegate.Add(RecordList.onChange, OnRecordListChanged);
        EventDelegate.Add(CheckpointList.onChange, OnCheckpointListChanged);
        EventDelegate.Add(SaveButton.onClick, OnSaveClick);
        EventDelegate.Add(NewRecordButton.onClick, OnNewRecordClick);
        EventDelegate.Add(NewButton.onClick, OnNewButtonClick);
        EventDelegate.Add(PlayButton.onClick, OnPlayButtonClick);
        EventDelegate.Add(UpdateButton.onClick, OnUpdateButtonClick);
        EventDelegate.Add(DeleteButton.onClick, OnDeleteButtonClick);
    }


    void OnRecordModeChanged() {
        // Records are loaded from disk only on the first toggle. Until then records is null, so
        // the handlers that use it expect record mode to have been opened once.
        if (records == null) {
            ShowLoadingScreen("Loading records");
            records = new List<Record>();
            Load();

            RecordList.items = records.Select(r => r.Name).ToList();
            // Preselects the first loaded record; with no files the list stays empty and nothing
            // is selected.
            if(records.Any())
                RecordList.value = records.FirstOrDefault().Name;
            HideLoadingScreen();

        }

        var v = RecordModeToggle.value;
        SetActive(v, MenuContainer);
    }

    void Load() {
        // Each JSON file holds one record: a name and an ordered array of checkpoints, each with a
        // duration, position and rotation.
        var files = Directory.GetFiles(RecordFolder,"*.json");
        foreach (var file in files) {
            try {
                var reader = new StreamReader(file);
                JsonData j = JsonMapper.ToObject(reader.ReadToEnd());
                reader.Close();

                var record = new Record(j.String("name"));

                var jCheckpoints = j["checkpoints"];
                for (var i = 0; i < jCheckpoints.Count; i++)
                {
                    JsonData jCheckpoint = jCheckpoints[i];
                    var duration = jCheckpoint.Float("duration").Value;
                    var position = jCheckpoint["position"].Vector3();
                    var rotation = jCheckpoint["rotation"].Quaternion();

                    var checkpoint = new Checkpoint(record, position, rotation, duration);
                    record.Checkpoints.Add(checkpoint);
                }

                records.Add(record);
            }
            catch (Exception ex) {
                // A file that fails to read or parse is logged and skipped, so the other files
                // still load. The log uses the inner exception's message when there is one.
                ex = ex.InnerException ?? ex;
                Debug.LogError(ex.Message);
            }
        }
    }

    void OnNewRecordClick() {
        // Uses the name label's text. A repeated name adds a second record, but the lookup by name
        // in OnRecordListChanged always finds the first.
        var record = new Record(NameLabel.text);
        records.Add(record);
        RecordList.items = records.Select(r => r.Name).ToList();
        RecordList.value = record.Name;
    }


    void OnSaveClick() {
        var folder = RecordFolder;

        foreach (var record in records) {
            // Records with no checkpoints are not written. A new empty record is therefore gone
            // after reload, and a file saved earlier under that name stays as it was.
            if (record.Checkpoints.Count == 0)
                continue;

            JsonData jsonData = new JsonData();
            JsonData jCheckpoints = new JsonData();

            jsonData["name"] = record.Name;
            jsonData["checkpoints"] = jCheckpoints;

            foreach (var checkpoint in record.Checkpoints) {
                var jCheckpoint = new JsonData();
                jCheckpoints.Add(jCheckpoint);
                jCheckpoint["duration"] = checkpoint.Duration;
                jCheckpoint["position"] = checkpoint.Position.Json();
                jCheckpoint["rotation"] = checkpoint.Rotation.Json();
            }
            // The file name is the record name, so saving replaces that record's earlier file.
            var path = Path.Combine(folder, record.Name + ".json");

            using (var stream = new StreamWriter(path)) {
                stream.Write(jsonData.ToJson());
            }
        }
    }

    void OnRecordListChanged() {
        checkpoint = null;
        // Finds the record by the list's text value; a null result hides the checkpoint list and
        // the New button.
        record = records.FirstOrDefault(r => r.Name == RecordList.value);

        SetActive(record != null, CheckpointList.gameObject, NewButton.gameObject);

        if (record != null) {
            NameLabel.text = record.Name;
            CheckpointList.items = record.Checkpoints.Select(c => c.ToString()).ToList();
        }
    }

    void OnCheckpointListChanged() {
        if (CheckpointList.value != null) {
            // Checkpoints are matched by their display string, so the first one with that text
            // wins. A null list value keeps the previous checkpoint.
            checkpoint = record.Checkpoints.FirstOrDefault(r => r.ToString() == CheckpointList.value);
        }

        SetActive(checkpoint != null, DeleteButton.gameObject, SelectedObjectPanel.gameObject);

        if (checkpoint != null) {
            Transform.position = checkpoint.Position;
            Transform.rotation = checkpoint.Rotation;

            // The label shows two decimals, and the New and Update handlers parse this text back.
            DurationLabel.text = checkpoint.Duration.ToString("F2");
        }
    }

    void OnNewButtonClick() {
        if (record == null)
            return;

        var t = Transform;

        float duration;
        // Uses 5 seconds when the label doesn't hold a number.
        if (!float.TryParse(DurationLabel.text, out duration))
            duration = 5;

        // With a checkpoint selected, its index goes to NewCheckpoint; otherwise null is passed.
        int? index = null;
        if (checkpoint != null) {
            index = record.Checkpoints.IndexOf(checkpoint);
        }

        Checkpoint newCheckpoint = record.NewCheckpoint(t.position, t.rotation, duration, index);

        // The list is rebuilt after each change so its entries mirror record.Checkpoints in order.
        CheckpointList.items = record.Checkpoints.Select(c => c.ToString()).ToList();
        CheckpointList.value = newCheckpoint.ToString();
    }

    void OnUpdateButtonClick() {
        if (record == null || checkpoint == null)
            return;

        float duration;
        // An unparseable duration keeps the old one, while the pose is always replaced with the
        // camera parent's current pose.
        if (float.TryParse(DurationLabel.text, out duration)) {
            checkpoint.Duration = duration;
        }

        var t = Transform;
        checkpoint.Position = t.position;
        checkpoint.Rotation = t.rotation;
    }

    void OnDeleteButtonClick() {
        if (record == null || checkpoint == null)
            return;

        record.Checkpoints.Remove(checkpoint);
        checkpoint = null;

        CheckpointList.items = record.Checkpoints.Select(c => c.ToString()).ToList();
        // After a delete, the first remaining entry is selected, or null when the record is now
        // empty.
        CheckpointList.value = CheckpointList.items.FirstOrDefault();
    }

    void OnPlayButtonClick() {
        // The same button starts and stops playback.
        play = !play;
        if (play) {
            // This is set before the record check, so play stays on and Update still drives the
            // SnakeTracker even with no record selected.
            playStartTime = Time.time;
            if (record == null) {
                return;
            }
            record.PreparePlay();
            // Starting from a selected checkpoint other than the last shifts the start back by its
            // StartTime. For example, a StartTime of 12 makes the first frame's elapsed time about
            // 12 seconds.
            if (checkpoint != null && checkpoint != record.Checkpoints.LastOrDefault()) {
                playStartTime -= checkpoint.StartTime;
            }

        } else {
            // On stop, the tracker gets a very large time. This draws the whole snake line and
            // puts its marker at the end whenever the track lasts less than that.
            SnakeTracker.Instance.SetCurrentTime(1E5f);
        }
    }


    void Update() {
        if (!play)
            return;

        // Elapsed seconds in scaled game time, because Time.time follows the Time.timeScale set in
        // RecorderSettings.
        var time = Time.time - playStartTime;
        SnakeTracker.Instance.SetCurrentTime(time);

        if (record == null)
            return;

        ITransform t = record.GetTransform(time);
        // A null pose from the record ends playback; if a checkpoint is selected, the camera is
        // returned to it.
        if (t == null) {
            play = false;

            if (checkpoint != null) {
                OnCheckpointListChanged();
            }
            return;
        }

        Transform.position = t.Position;
        Transform.rotation = t.Rotation;
    }

    public void EnableUI(bool enable) {
        SetActive(enable, UIContainer);
    }

    public bool IsActiveUI() {
        return UIContainer.activeInHierarchy;
    }

    /// <summary>
    /// Shared helper that shows or hides several objects at once.
    /// </summary>
    public static void SetActive(bool isActive, params GameObject[] gameObjects) {
        foreach (var go in gameObjects)
            go.SetActive(isActive);
    }

    public void ShowLoadingScreen(string text)
    {
        LoadingScreenLabel.text = text;
        LoadingScreen.SetActive(true);
    }

    public void HideLoadingScreen()
    {
        LoadingScreen.SetActive(false);
    }

    
}

/*
 * Backs a settings dialog for the recorder. Closing the dialog applies the typed playback speed
 * and frame rate. Two other actions switch the terrain to high-end settings or preload all its
 * levels of detail behind the owner's loading screen.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class RecorderSettings : MonoBehaviour {
    public Recorder owner;
    public GameObject dialog;
    public UIInput speedInput;
    public UIInput frameRateInput;

    void Awake() {
        dialog.SetActive(false);
    }

    public void ToggleDialog() {
        // Inputs are read only when an open dialog is being closed; a value that fails to parse is
        // logged and leaves the current setting unchanged.
        if (dialog.activeSelf) {
            var speedValue = speedInput.value;
            float speed;
            var successSpeed = Single.TryParse(speedValue,out speed);
            if(!successSpeed)
                Debug.LogError("Can not parse speed value: "+speedValue);
            else
                Time.timeScale = speed;


            var frameRateValue = frameRateInput.value;
            int frameRate;
            var successFrameRate = Int32.TryParse(frameRateValue,out frameRate);
            if(!successFrameRate)
                Debug.LogError("Can not parse frameRate value: "+frameRateValue);
            else {
                Application.targetFrameRate = frameRate;
                Debug.Log("QualitySettings.vSyncCount: " + QualitySettings.vSyncCount);
                // A positive frame rate turns vSync off so targetFrameRate can take effect; zero
                // or a negative value turns vSync back on at one sync per frame.
                QualitySettings.vSyncCount = (frameRate>0)? 0 : 1;
            }
        }

        dialog.SetActive(! dialog.activeSelf);
    }

    public void HighEndSettings() {
        TerrainFacade.Instance.SetHighEndSettings();
    }

    public void PreloadAll() {
        StartCoroutine(PreloadAllCo());
    }

    IEnumerator PreloadAllCo() {
        owner.ShowLoadingScreen("Preloading ...");
        HighEndSettings();
        // The loading screen stays up until the terrain coroutine has finished loading all levels.
        yield return StartCoroutine(TerrainFacade.Instance.ForceLoadAllLODsCo());
        owner.HideLoadingScreen();
    }
}

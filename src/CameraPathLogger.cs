/*
 * Records this object's transform to a text file, or replays a recorded file, but only outside
 * production builds. Start picks the mode: an empty loadCameraPath records, otherwise playback
 * runs. Recording checks once per second and appends a pipe-separated line only when the pose
 * changed. Playback reads those lines in order and eases toward each pose until its logged time.
 */
#define DALVOLIX_DEV
using System.IO;
using UnityEngine;

public class CameraPathLogger : MonoBehaviour
{
    private const string kFilePath = "CameraPath.txt";

    public string loadCameraPath;
    private Vector3 lastPos;
    private Quaternion lastRot;

    private void Start()
    {
        if (CurrentApplicationInfo.IsProduction())
        {
            Object.Destroy(this);
            return;
        }

        // The log is cleared at every start, in both modes, so each recording begins with an empty
        // file.
        if (File.Exists(kFilePath))
        {
            File.Delete(kFilePath);
        }

        if (string.IsNullOrEmpty(loadCameraPath))
        {
            StartCoroutine(Record());
        }
        else
        {
            StartCoroutine(Playback());
        }
    }

    private System.Collections.IEnumerator Record()
    {
        while (true)
        {
            var pos = transform.position;
            var rot = transform.rotation;
            // Unchanged poses are skipped, so gaps between logged times mean the camera was still.
            if (lastPos != pos || lastRot != rot)
            {
                using (var sw = File.AppendText(kFilePath))
                {
                    sw.WriteLine(
                        LogUtils.ToString(pos).PadLeft(50, ' ') +
                        " | " +
                        LogUtils.ToString(rot).PadLeft(50, ' ') +
                        " | " +
                        Time.time);
                }

                lastPos = pos;
                lastRot = rot;
            }

            yield return new WaitForSeconds(1);
        }
    }

    private System.Collections.IEnumerator Playback()
    {
        while (!TerrainFacade.Instance.IsHeightmapReady())
        {
            yield return null;
        }

        float startTime = Time.time;

        string[] lines = File.ReadAllLines(loadCameraPath);
        foreach (string s in lines)
        {
            var strs = s.Split('|');
            var pos = LogUtils.ParseVector3(strs[0]);
            var rot = LogUtils.ParseQuaternion(strs[1]);
            // The third column is the Time.time at recording, read here as seconds since playback
            // began.
            float time = float.Parse(strs[2]);

            float lastTime = Time.time;
            while (Time.time - startTime < time)
            {
                // Share of the span from lastTime to the target time already elapsed: with
                // startTime 0, lastTime 2 and time 5, at Time.time 3.5 f is 0.5. Lerp starts from
                // the moved transform each step, so motion eases in.
                float f = (Time.time - lastTime) / (time + startTime - lastTime);
                transform.position = Vector3.Lerp(transform.position, pos, f);
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, f);
                yield return new WaitForSeconds(0.01f);
            }

            transform.position = pos;
            transform.rotation = rot;
        }

        Debug.Log("Finished playing camera path");
    }
}

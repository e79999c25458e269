// Stand-in for the Everyplay video recording service: keeps whether it records and counts the
// recordings made; sharing and playing act on the last one and say so in the log.
using UnityEngine;

public static class Everyplay
{
    public static bool recordingSupported = true;
    public static bool recording;
    public static int recordings;

    public static bool IsRecordingSupported()
    {
        return recordingSupported;
    }

    public static bool IsRecording()
    {
        return recording;
    }

    public static void StartRecording()
    {
        recording = true;
        Debug.Log("Everyplay: recording");
    }

    public static void StopRecording()
    {
        if (recording)
        {
            recording = false;
            recordings++;
            Debug.Log("Everyplay: recording " + recordings + " stopped");
        }
    }

    public static void ShowSharingModal()
    {
        Debug.Log(recordings == 0 ? "Everyplay: nothing to share" : "Everyplay: sharing recording " + recordings);
    }

    public static void PlayLastRecording()
    {
        Debug.Log(recordings == 0 ? "Everyplay: nothing to play" : "Everyplay: playing recording " + recordings);
    }
}

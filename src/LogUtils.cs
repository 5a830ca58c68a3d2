/*
 * Writes error and exception log messages to standard output as a framed banner, tagged with the
 * chosen area when one exists, and converts vectors and quaternions to and from strings of
 * space-separated numbers.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug=UnityEngine.Debug;

public class LogUtils
{
	// Pipeline stuff.
	public static void PipelineBatchModeLogCallback(string message, string stackTrace, LogType type)
	{
		BatchModeLogCallback(null, message, stackTrace, type);
	}

	public static void RuntimeBatchModeLogCallback(string message, string stackTrace, LogType type)
	{
		// The Area line is added only when the main controller and its chosen area both exist.
		string area = (UIMainController.instance != null && UIMainController.instance.chosenArea != null) ? UIMainController.instance.chosenArea.CountryArea.ToString() : null;
		BatchModeLogCallback(area, message, stackTrace, type);
	}

	private static void BatchModeLogCallback(string area, string message, string stackTrace, LogType type)
	{
		// Warnings and plain log messages are ignored, and the banner only prints; it stops
		// nothing itself.
		if (type == LogType.Error || type == LogType.Exception)
		{
		    Console.WriteLine (            
				"\n\n" +
				"==============================================================================" + "\n" +
				(area == null ? String.Empty : "Area: " + area + "\n\n" ) +
				"Terminating pipeline. Error: " + "\n\n" +
				"'" + message + "'" + "\n\n" +
				stackTrace + "\n" +
				"==============================================================================" + "\n");

		}

	}

	public static string ToString(Vector3 v)
	{
		return v.x + " " + v.y + " " + v.z;
	}

	public static string ToString(Quaternion v)
	{
		return v.x + " " + v.y + " " + v.z + " " + v.w;
	}

	public static Vector3 ParseVector3(string s)
	{
		float[] fs = ParseFloats(s);
		return new Vector3(fs[0], fs[1], fs[2]);
	}

	public static Quaternion ParseQuaternion(string s)
	{
		float[] fs = ParseFloats(s);
		return new Quaternion(fs[0], fs[1], fs[2], fs[3]);
	}

	private static float[] ParseFloats(string s)
	{
		string[] values = s.Split(' ');
		// Empty pieces are dropped, so "1  2 3" with a double space still gives 1, 2, 3; too few
		// numbers makes the parsers above throw IndexOutOfRangeException.
		return values.Where(x => !string.IsNullOrEmpty(x)).Select(float.Parse).ToArray();
	}
}

/*
 * Starts, finds and stops an external zbletool executable stored under the application data
 * folder. LaunchZBle starts it through the shell with a hidden or normal window and returns the
 * process, or null if starting throws. KillZBle and IsZBleRunning match running processes by name
 * alone, without the .exe extension.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public static class ZBle_Utility
{
    private const string ZBLE_PATH = "ZBletool";
    private const string ZBLE_NAME = "zbletool";

    /// <summary>
    /// Where LaunchZBle looks for the executable: <dataPath>\ZBletool\zbletool.exe with Windows separators.
    /// </summary>
    public static string ZBlePath => Application.dataPath + "\\" + string.Format("{0}\\{1}.exe", ZBLE_PATH, ZBLE_NAME);

    public static Process LaunchZBle(bool isBackground)
    {
        string path = ZBlePath;

        ProcessStartInfo psi = new ProcessStartInfo();
        psi.UseShellExecute = true;
        psi.FileName = path;

        if (isBackground)
        {
            psi.WindowStyle = ProcessWindowStyle.Hidden;
        }
        else
        {
            psi.WindowStyle = ProcessWindowStyle.Normal;
        }

        try
        {
            // Any start failure, such as a missing file, is swallowed, so callers must check the
            // result for null.
            return Process.Start(psi);
        }
        catch (Exception)
        {
        }

        return null;
    }

    public static void KillZBle()
    {
        // Kills every process with that name, not only one that LaunchZBle started.
        foreach (Process process in Process.GetProcessesByName(ZBLE_NAME))
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }

    public static bool IsZBleRunning()
    {
        Process[] processList = Process.GetProcessesByName(ZBLE_NAME);

        // True as soon as one matching process has not exited; with no matches, the count stays 0
        // and the result is false.
        int activeProcessCount = 0;

        foreach (Process process in processList)
        {
            if (!process.HasExited)
            {
                activeProcessCount++;
            }
        }

        return activeProcessCount > 0;
    }
}

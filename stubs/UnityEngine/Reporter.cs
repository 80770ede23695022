// Stand-in for the Reporter log-viewer asset: it keeps the log lines and draws them, here on the
// console, when OnGUIDraw is called.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    private readonly List<string> logs = new List<string>();
    private int drawn;

    void Awake()
    {
        Application.logMessageReceived += (condition, stackTrace, type) => logs.Add(type + ": " + condition);
    }

    public void OnGUIDraw()
    {
        for (; drawn < logs.Count; drawn++)
            System.Console.WriteLine("Reporter | " + logs[drawn]);
    }
}

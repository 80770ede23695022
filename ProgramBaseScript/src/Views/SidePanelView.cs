using System;
using UnityEngine;
using UnityEngine.UI;

public class SidePanelView : MonoBehaviour
{
    public BodySizeInfoView BodySizeInfoView;
    public StatusBulbGroupView StatusBulbGroupView;
    public Button UpdateBodySizeButton;

    /// <summary>Asks for the body size in the details view's input fields.</summary>
    public event Action UpdateBodySizeRequest;

    void Awake()
    {
        UpdateBodySizeButton.onClick.AddListener(() => UpdateBodySizeRequest?.Invoke());
    }
}

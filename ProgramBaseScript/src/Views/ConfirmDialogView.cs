using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks before an action: OnConfirm is raised only by the confirm button.
/// </summary>
public class ConfirmDialogView : MonoBehaviour
{
    public Button ConfirmButton;
    public Button CancelButton;

    public event Action OnConfirm;

    void Awake()
    {
        ConfirmButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            OnConfirm?.Invoke();
        });
        CancelButton.onClick.AddListener(() => gameObject.SetActive(false));
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}

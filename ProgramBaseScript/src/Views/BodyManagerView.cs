/*
 * Lists the body size presets as labels made under this object, keeping BodySizeConfigs and items
 * in step by index. Selecting an item colors it green, turns the previous one white and raises
 * OnBodyConfigChange. The remove button only raises OnRemoveButtonClick; the handler then calls
 * RemoveBodyConfig. Renaming shows RenameField, and when editing ends the new name is reported and
 * written onto the label.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The body size presets, one item each, made under this list at run time: select, add, rename
/// and delete.
/// </summary>
public class BodyManagerView : MonoBehaviour
{
    public Button NewButton;
    public Button SaveButton;
    public Button RemoveButton;
    public Button RenameButton;
    public TMP_InputField RenameField;
    public ScrollRect Scroll;

    public List<BodySizeConfig> BodySizeConfigs { get; } = new List<BodySizeConfig>();
    public int CurrenSelectedIndex { get; private set; }
    /// <summary>The item that the last remove or rename was asked for.</summary>
    public int LastActionIndex { get; private set; }

    public event Action<int> OnBodyConfigChange;
    public event Action OnRemoveButtonClick;
    public event Action<int, string> OnRenameComplete;

    private List<TextMeshProUGUI> items = new List<TextMeshProUGUI>();

    void Awake()
    {
        RemoveButton.onClick.AddListener(() =>
        {
            LastActionIndex = CurrenSelectedIndex;
            OnRemoveButtonClick?.Invoke();
        });
        RenameButton.onClick.AddListener(() => TriggerBodySizeItemRename(CurrenSelectedIndex));
        RenameField.onEndEdit.AddListener(CompleteRename);
        RenameField.gameObject.SetActive(false);
    }

    public void AddBodyConfig(BodySizeConfig config)
    {
        var item = new GameObject(config.name);
        item.transform.SetParent(transform);
        var label = item.AddComponent<TextMeshProUGUI>();
        label.text = config.name;
        // The index is looked up at click time, not captured, so it stays right after earlier
        // items are removed.
        item.AddComponent<Button>().onClick.AddListener(() => Select(items.IndexOf(label)));

        BodySizeConfigs.Add(config);
        items.Add(label);
    }

    public void RemoveBodyConfig(BodySizeConfig config)
    {
        int index = BodySizeConfigs.IndexOf(config);
        BodySizeConfigs.RemoveAt(index);
        Destroy(items[index].gameObject);
        items.RemoveAt(index);

        // Example: with three items and the third selected, removing it leaves two, so 2 >= 2 and
        // the selection moves to 1. Removing a middle item keeps the index, which then points at
        // the next item.
        if (CurrenSelectedIndex >= BodySizeConfigs.Count)
        {
            Select(BodySizeConfigs.Count - 1);
        }
    }

    public void Select(int index)
    {
        // Skips recoloring when the old index is past the end after a removal.
        if (CurrenSelectedIndex < items.Count)
        {
            items[CurrenSelectedIndex].color = Color.white;
        }
        CurrenSelectedIndex = index;
        items[index].color = Color.green;
        OnBodyConfigChange?.Invoke(index);
    }

    /// <summary>
    /// Opens the rename field on that item; the name is taken when editing ends.
    /// </summary>
    public void TriggerBodySizeItemRename(int index)
    {
        LastActionIndex = index;
        RenameField.gameObject.SetActive(true);
        RenameField.text = BodySizeConfigs[index].name;
    }

    private void CompleteRename(string newName)
    {
        RenameField.gameObject.SetActive(false);
        OnRenameComplete?.Invoke(LastActionIndex, newName);

        // Only the label changes here; BodySizeConfigs is left to whoever handles
        // OnRenameComplete.
        items[LastActionIndex].name = newName;
        items[LastActionIndex].text = newName;
    }

    public void ScrollToBottom()
    {
        // 0 is the bottom of a ScrollRect's vertical normalized position.
        Scroll.verticalNormalizedPosition = 0f;
    }
}

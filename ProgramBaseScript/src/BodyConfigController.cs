/*
 * Keeps the body-size preset list in the details panel in step with the model, and saves custom
 * presets to disk. Enable subscribes to view, overlay and model events, and Disable removes the
 * same handlers, so each Enable needs a matching Disable before the next one. When the model
 * reports a change, the view's list is compared with the model's list, and only the items that
 * differ are added or removed. New presets take the current input field values. Custom presets are
 * written to one JSON file under the streaming assets path and read back when the model reports
 * its list was initialised.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class BodyConfigController : IController
{
    private UIView view;
    private DetailsView detailsPanelView;
    private DetailsOverlayView overlayView;
    private BodyManagerView bodyManagerView;
    private InputFieldGroupView inputFieldGroupView;
    private ModelsManager models;
    private const string JSON_FILE_NAME = "/CustomBodySize.json";

    public BodyConfigController(UIView view, DetailsView detailsView, ModelsManager models)
    {
        this.view = view;
        this.detailsPanelView = detailsView;
        overlayView = detailsView.OverlayView;
        bodyManagerView = detailsView.BodyManagerView;
        inputFieldGroupView = detailsPanelView.InputFieldGroupView;
        this.models = models;
    }

    public override void Enable()
    {
        // Side panel
        view.SidePanelView.UpdateBodySizeRequest += UpdateBodySizeRequestHandler;

        // Event from bodyManagerView
        overlayView.DeleteConfig.OnConfirm += RemoveBodySizeConfigHandler;
        // Clicking remove only opens the delete confirmation; the removal happens in
        // RemoveBodySizeConfigHandler once the user confirms.
        bodyManagerView.OnRemoveButtonClick += overlayView.DeleteConfig.Show;
        bodyManagerView.OnRenameComplete += models.RenameBodySizeConfig;
        bodyManagerView.OnBodyConfigChange += UpdateBodyConfigInputField;

        // Event from details panel
        bodyManagerView.NewButton.onClick.AddListener(AddCustomBodyConfig);
        bodyManagerView.SaveButton.onClick.AddListener(SaveCustomBodyConfig);

        // Event from model
        models.OnBodySizeConfigChanged += CheckBodySizeConfig;
        models.OnBodySizeConfigInit += LoadCustomBodyConfig;
    }

    public override void Disable()
    {
        // Side panel
        view.SidePanelView.UpdateBodySizeRequest -= UpdateBodySizeRequestHandler;

        // Event from bodyManagerView
        overlayView.DeleteConfig.OnConfirm -= RemoveBodySizeConfigHandler;
        bodyManagerView.OnRemoveButtonClick -= overlayView.DeleteConfig.Show;
        bodyManagerView.OnRenameComplete -= models.RenameBodySizeConfig;
        bodyManagerView.OnBodyConfigChange -= UpdateBodyConfigInputField;

        // Event from detailsView
        bodyManagerView.NewButton.onClick.RemoveListener(AddCustomBodyConfig);
        bodyManagerView.SaveButton.onClick.RemoveListener(SaveCustomBodyConfig);

        // Event from model
        models.OnBodySizeConfigChanged -= CheckBodySizeConfig;
        models.OnBodySizeConfigInit -= LoadCustomBodyConfig;
    }

    #region Event handler
    /// <summary>
    /// Shows the chosen preset's values in the input fields; an index at or past the end of the
    /// view's list is ignored.
    /// </summary>
    private void UpdateBodyConfigInputField(int index)
    {
        if (index < bodyManagerView.BodySizeConfigs.Count)
        {
            BodySizeConfig config = bodyManagerView.BodySizeConfigs[index];
            inputFieldGroupView.SetBodyConfig(config);
        }
    }

    private void RemoveBodySizeConfigHandler()
    {
        // The view records which item the remove click came from, so confirming the overlay shown
        // in between removes that item.
        int lastClickedIndex = bodyManagerView.LastActionIndex;
        models.RemoveBodySizeConfig(lastClickedIndex);
    }

    private void UpdateBodySizeRequestHandler()
    {
        // Copies what is currently typed in the input fields to the side panel summary, not the
        // stored preset.
        BodySizeConfig currentConfig = inputFieldGroupView.GetBodyConfig();
        view.SidePanelView.BodySizeInfoView.SetBodyConfig(currentConfig);
    }
    #endregion

    private void CheckBodySizeConfig()
    {
        // Example: the model holds A, B, C and the view holds A, B, D; the difference is C and D,
        // so C is added and D removed, and the view then matches the model as a set.
        var updateList = GetDifference_BodySize(models.BodySizeConfigList);
        UpdateBodySizeConfig(updateList);
    }

    // For checking if "models.BodySizeConfigList" has been updated or not
    private List<BodySizeConfig> GetDifference_BodySize(List<BodySizeConfig> configList)
    {
        // Get all elements in union but excepts the common ones. => Difference
        return configList.Union(bodyManagerView.BodySizeConfigs).Except(
               configList.Intersect(bodyManagerView.BodySizeConfigs)).ToList();
    }

    /// <summary>
    /// An item already in the view is one the model dropped, so it is removed; any other item is
    /// new in the model and is added. Items are matched with the type's own equality, and Union and
    /// Except drop duplicates.
    /// </summary>
    private void UpdateBodySizeConfig(List<BodySizeConfig> bodySizeConfigs)
    {
        foreach (var config in bodySizeConfigs)
        {
            if (bodyManagerView.BodySizeConfigs.Contains(config))
            {
                bodyManagerView.RemoveBodyConfig(config);
            }
            else
            {
                bodyManagerView.AddBodyConfig(config);
            }
        }
    }

    private void AddCustomBodyConfig()
    {
        int currentBodyIndex = bodyManagerView.CurrenSelectedIndex;
        // The new name is the selected preset's name with "_New" appended, so a preset named
        // "Tall" gives "Tall_New".
        string currentSelectedBodyName = bodyManagerView.BodySizeConfigs[currentBodyIndex].name + "_New";

        BodySizeConfig configToAdd = new BodySizeConfig();
        configToAdd.name = currentSelectedBodyName;
        // Marked as custom so that SaveCustomBodyConfig includes it.
        configToAdd.isCustomize = true;
        configToAdd.head = inputFieldGroupView.Head;
        configToAdd.neck = inputFieldGroupView.Neck;
        configToAdd.body = inputFieldGroupView.Body;
        configToAdd.shoulderWidth = inputFieldGroupView.Shoulder;
        configToAdd.upperArm = inputFieldGroupView.UpperArm;
        configToAdd.forearm = inputFieldGroupView.Forearm;
        configToAdd.hand = inputFieldGroupView.Hand;

        models.AddBodySizeConfig(configToAdd);

        // The count is read after the model call, so the rename starts on whatever item is last in
        // the view's list at that point.
        int newItemIndex = bodyManagerView.BodySizeConfigs.Count - 1;
        bodyManagerView.TriggerBodySizeItemRename(newItemIndex);
    }

    /// <summary> Save the customized configs of the body manager list to JSON file </summary>
    private void SaveCustomBodyConfig()
    {
        // Filter out custom config
        BodySizeConfig[] configsToSave = bodyManagerView.BodySizeConfigs.Where(config => config.isCustomize).ToArray();
        if (configsToSave == null) return;

        // The file is overwritten as a whole with only the custom presets; with no custom presets
        // it becomes an empty JSON array.
        string filePath = Application.streamingAssetsPath + JSON_FILE_NAME;
        string stringToSave = JsonConvert.SerializeObject(configsToSave, Formatting.Indented);
        File.WriteAllText(filePath, stringToSave);
    }

    private void LoadCustomBodyConfig()
    {
        string filePath = Application.streamingAssetsPath + JSON_FILE_NAME;
        // No file means no custom preset was saved yet; an empty or "null" JSON document yields
        // null and returns early too.
        if (!File.Exists(filePath)) return;
        BodySizeConfig[] configs = JsonConvert.DeserializeObject<BodySizeConfig[]>(File.ReadAllText(filePath));
        if (configs == null || configs.Length == 0) return;

        foreach (var config in configs)
        {
            // Loaded presets go through the model, the same way AddCustomBodyConfig adds new ones,
            // rather than straight into the view.
            models.AddBodySizeConfig(config);
        }

        // Update "Delete, Rename, Save" buttons of body manager view
        bodyManagerView.gameObject.SetActive(true);

        // Scroll to the last element of list after all custom configs do addition
        bodyManagerView.ScrollToBottom();
    }
}

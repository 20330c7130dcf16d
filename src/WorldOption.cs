using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class WorldOption: MonoBehaviour {
    public string optionName;  // Name of the option, e.g., Seed or MapSize
    public TMP_Text text;

    Slider slider;
    TMP_InputField inputField;

    void Start() {
        // Check if this option has a Slider component
        slider = GetComponentInChildren<Slider>();
        if (slider != null) {
            // Pushes the slider's starting value so the option is set even if the user never moves
            // it.
            UpdateDisplayedValue(slider.value);  // Set initial display value

            // Add listener to handle slider value change
            slider.onValueChanged.AddListener(OnValueChanged);

            UpdateWorldOption(slider.value);
        }

        // Check if this option has an InputField component
        inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null) {
            // Add listener to handle input field value change
            inputField.onValueChanged.AddListener(OnInputChanged);
        }
    }

    void OnValueChanged(float value) {
        UpdateDisplayedValue(value);
        UpdateWorldOption(value);
    }

    void OnInputChanged(string value) {
        // The world name is stored as text; every other option is numeric.
        if (optionName == "worldName") {
            UpdateWorldOption(value);
        }
        else {

            // Parsing follows the current culture's decimal separator. Text that fails both parses
            // leaves the display and the option unchanged.
            if (float.TryParse(value, out float parsedValue)) {
                UpdateDisplayedValue(parsedValue);  // Update the value display
                UpdateWorldOption(parsedValue);  // Set the corresponding world option
            }
            else if (int.TryParse(value, out int parsedIntValue)) {
                UpdateDisplayedValue(parsedIntValue);  // Update the value display
                UpdateWorldOption(parsedIntValue);  // Set the corresponding world option
            }
        }
    }

    /// <summary>
    /// 3.0 shows as "3", and 0.456 shows as "0.46".
    /// </summary>
    void UpdateDisplayedValue(object value) {
        // Numeric values are formatted, anything else keeps the current text
        text.text = value switch {
            float floatValue => floatValue % 1 == 0 ? ((int)floatValue).ToString() : floatValue.ToString("F2"),
            int intValue => intValue.ToString(),
            _ => text.text,
        };
    }

    void UpdateWorldOption(object value) {
        if (value is float floatValue) {
            // For float, directly call SetFloatOrIntValue
            TransmittedDataManager.Instance.transmittedWorldOptions.SetFloatOrIntValue(optionName, floatValue);
        }
        if (value is string stringValue) {
            // For string, directly call SetStringValue
            TransmittedDataManager.Instance.transmittedWorldOptions.SetStringValue(optionName, stringValue);
        }
    }
}

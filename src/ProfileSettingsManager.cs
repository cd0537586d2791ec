/*
 * Indexes the components of a Volume's shared profile by their type name, so other code can read,
 * change, add or remove them by string. Start must run before the other methods, because it fills
 * the dictionary from volume.sharedProfile. The get and modify methods look up a component by
 * name, then use reflection to read one of its public fields as a VolumeParameter<T>. A failed
 * lookup logs a warning instead of throwing. Changes go to the shared profile asset, not to a
 * per-volume copy.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

public class ProfileSettingsManager : MonoBehaviour
{
    public Volume volume; // Reference to the Volume component
    private VolumeProfile profile;
    private Dictionary<string, VolumeComponent> effects = new Dictionary<string, VolumeComponent>();

    void Start()
    {
        profile = volume.sharedProfile;
        InitializeEffects();
    }

    void InitializeEffects()
    {
        // Clear any existing effects
        effects.Clear();

        // Iterate through all components in the profile
        foreach (var component in profile.components)
        {
            // Indexer assignment overwrites, so a repeated type name keeps only the last
            // component; a Bloom component is stored under "Bloom".
            effects[component.GetType().Name] = component;
        }
    }

    public void ModifyEffectSetting<T>(string effectName, string propertyName, T value) where T : struct
    {
        if (effects.TryGetValue(effectName, out var effect))
        {
            // Only public instance fields are searched, as effects hold their parameters. T must
            // match the parameter's value type, for example float for a float parameter.
            var fieldInfo = effect.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo != null)
            {
                var parameter = fieldInfo.GetValue(effect) as VolumeParameter<T>;
                if (parameter != null)
                {
                    // Without overrideState the volume keeps using the default, so the new value
                    // would have no visible effect.
                    parameter.overrideState = true;
                    parameter.value = value;
                }
                else
                {
                    Debug.LogWarning($"Property {propertyName} is not a VolumeParameter<{typeof(T).Name}>");
                }
            }
            else
            {
                Debug.LogWarning($"Property {propertyName} not found on {effectName}");
            }
        }
        else
        {
            Debug.LogWarning($"Effect {effectName} not found in the profile");
        }
    }

    public T GetEffectSetting<T>(string effectName, string propertyName) where T : struct
    {
        if (effects.TryGetValue(effectName, out var effect))
        {
            var fieldInfo = effect.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo != null)
            {
                var parameter = fieldInfo.GetValue(effect) as VolumeParameter<T>;
                if (parameter != null)
                {
                    return parameter.value;
                }
                else
                {
                    Debug.LogWarning($"Property {propertyName} is not a VolumeParameter<{typeof(T).Name}>");
                }
            }
            else
            {
                Debug.LogWarning($"Property {propertyName} not found on {effectName}");
            }
        }
        else
        {
            Debug.LogWarning($"Effect {effectName} not found in the profile");
        }
        // Every failed lookup falls through to here and returns default(T), 0 for a float, so a
        // real zero cannot be told from a missing setting.
        return default;
    }

    public void AddEffect<T>() where T : VolumeComponent
    {
        string effectName = typeof(T).Name;
        if (!effects.ContainsKey(effectName))
        {
            // Add<T>(false) leaves every parameter's override off, so the new effect changes
            // nothing until ModifyEffectSetting sets a value.
            var effect = profile.Add<T>(false);
            effects[effectName] = effect;
        }
        else
        {
            Debug.LogWarning($"Effect {effectName} already exists in the profile");
        }
    }

    public void RemoveEffect(string effectName)
    {
        if (effects.TryGetValue(effectName, out var effect))
        {
            // Removing from both the profile and the dictionary keeps them in step, so a later
            // AddEffect of the same type is allowed.
            profile.components.Remove(effect);
            effects.Remove(effectName);
        }
        else
        {
            Debug.LogWarning($"Effect {effectName} not found in the profile");
        }
    }
}

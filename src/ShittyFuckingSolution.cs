/*
 * Stores a fixed string under the BeatGame key in PlayerPrefs when started.
 */
using UnityEngine;

public class ShittyFuckingSolution : MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.SetString("BeatGame", "Probably.");
    }
}

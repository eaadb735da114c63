/*
 * Copies the slider value into the global listener volume each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVolume : MonoBehaviour {

    public Slider mVolumeSlider;

    void Update() {

        AudioListener.volume = mVolumeSlider.value;

    }
}

/*
 * Loads the saved music and SFX volumes into sliders on enable, pushes slider changes to
 * GlobalAudioManager with a rate-limited feedback sound, and ApplyAllChanges stores them in the
 * save data. Near the bottom of a slider's range, -120 is sent instead of the slider value.
 */
using UnityEngine;
using UnityEngine.UI;
using Magic;
using DarkTonic.MasterAudio;

public class SoundOptions : OptionMenu 
{
    public Slider musicSlider;
    public Slider sfxSlider;

    float lastTimeSounds = 0;

    public override void OnEnable()
    {
        base.OnEnable();

	    if(musicSlider)
        {
            // Clamping keeps the saved value inside the slider's range, so a stored -120 lands at
            // minValue if the range does not reach that low.
            musicSlider.value = Mathf.Clamp(SaveManager.GetSavedData().optionsGameValues.musicVolume, musicSlider.minValue, musicSlider.maxValue);
            GlobalAudioManager.SetMusicVolume(musicSlider.value);
        }

        if(sfxSlider)
        {
            sfxSlider.value = Mathf.Clamp(SaveManager.GetSavedData().optionsGameValues.SFXVolume, sfxSlider.minValue, sfxSlider.maxValue);
            GlobalAudioManager.SetSFXVolume(sfxSlider.value);
        }

        // Reapplies both volumes through the change handlers so the low-range -120 rule also
        // covers the loaded values.
        OnMusicVolumeChanged();
        OnSoundsVolumeChanged();
    }

    public void OnMusicVolumeChanged()
    {
        // Below 10% of the slider's range, the volume is sent as -120; on a 0..1 slider, a value
        // of 0.05 sends -120.
        GlobalAudioManager.SetMusicVolume(musicSlider.normalizedValue < 0.1f ? -120 : musicSlider.value);

        // The 0.25 s throttle uses one timestamp for both sliders, so a change on either one mutes
        // the other's feedback sound for that time.
        if(lastTimeSounds < Time.unscaledTime - 0.25f)
        {
            lastTimeSounds = Time.unscaledTime;

            if (musicSlider.IsInteractable())
            {
                MasterAudio.FireCustomEventOnMasterAudio(PlayerUI.GetPlayerUI().buttonChangeMusic);
            }
        }
        
    }

    public void OnSoundsVolumeChanged()
    {
        GlobalAudioManager.SetSFXVolume(sfxSlider.normalizedValue < 0.1f ? -120 : sfxSlider.value);

        if (lastTimeSounds < Time.unscaledTime - 0.25f)
        {
            lastTimeSounds = Time.unscaledTime;

            if (sfxSlider.IsInteractable())
            {
                MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchMediumSoundEvent);
            }
        }
    }
    
    public override void ApplyAllChanges()
    {
        if(SaveManager.GetSavedData().optionsGameValues == null)
        {
            return;
        }

        // Uses <= instead of the handlers' <, so a slider at exactly 10% is sent and saved as -120
        // here only.
        GlobalAudioManager.SetMusicVolume(musicSlider.normalizedValue <= 0.1f ? -120 : musicSlider.value);
        GlobalAudioManager.SetSFXVolume(sfxSlider.normalizedValue <= 0.1f ? -120 : sfxSlider.value);

        SaveManager.GetSavedData().optionsGameValues.musicVolume = musicSlider.normalizedValue <= 0.1f ? -120 : musicSlider.value;
        SaveManager.GetSavedData().optionsGameValues.SFXVolume = sfxSlider.normalizedValue <= 0.1f ? -120 : sfxSlider.value;
    }
}

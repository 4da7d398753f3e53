/*
 * Plays video clips from the streaming assets folder into a render texture shown by a RawImage.
 * Init configures the VideoPlayer and the image once. DisplayVideo is a coroutine that pauses all
 * MasterAudio sound, shows frames once the clip is prepared, waits for playback to end, then
 * restores audio and hides the image. Pause and Resume keep that wait going, and a pending party
 * invite cuts it short.
 */
using Magic.Helpers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using DarkTonic.MasterAudio;

public abstract class BaseVideoPlayer : MonoBehaviour
{
    public bool isPlaying = false;

    public abstract void Init(string clipName, RenderTexture texture);

    public abstract IEnumerator DisplayVideo();

    public abstract void Pause();

    public abstract void Resume();

    public abstract void Hide();

    /// <summary>
    /// True if any Rewired player pressed any button this frame.
    /// </summary>
    public bool AnyPlayerInput()
    {
        for (int i = 0; i < Rewired.ReInput.players.AllPlayers.Count; i++)
        {
            if (Rewired.ReInput.players.AllPlayers[i].GetAnyButtonDown())
                return true;
        }
        return false;
    }
}

public class PcVideoPlayer : BaseVideoPlayer
{
    private VideoPlayer player;
    private RawImage image;

    private bool isPaused = false;

    public override void Init(string clipName, RenderTexture texture)
    {
        player = MagicGameObject.GetOrAddComponent<VideoPlayer>(gameObject);
        player.source = VideoSource.Url;
        player.playOnAwake = false;
        player.waitForFirstFrame = false;
        player.isLooping = false;
        player.playbackSpeed = 1f;
        player.renderMode = VideoRenderMode.RenderTexture;
        player.targetTexture = texture;
        player.aspectRatio = VideoAspectRatio.FitVertically;
        // Routes audio track 0 through this object's AudioSource, so the object needs one.
        player.audioOutputMode = VideoAudioOutputMode.AudioSource;
        player.controlledAudioTrackCount = 1;
        player.SetTargetAudioSource(0, GetComponent<AudioSource>());

        SetPath(clipName);

        player.Prepare();
        player.Stop();

        image = MagicGameObject.GetOrAddComponent<RawImage>(gameObject);
        image.texture = texture;
        image.color = Color.white;
        // Stays hidden until DisplayVideo sees the clip prepared, so the texture's old contents
        // are not shown.
        image.enabled = false;
    }

    public override void Hide()
    {
        player.Stop();
        image.enabled = false;
        ClearVideoTexture();
        MasterAudio.UnpauseEverything();
        isPlaying = false;
    }

    private void SetPath(string clipName)
    {
        // Windows  file:///  link does not work for video player, only Application.streamingAssetsPath right now
        player.url = $@"{Application.streamingAssetsPath}/Videos/{clipName}";
    }

    public override IEnumerator DisplayVideo()
    {
        MasterAudio.PauseEverything();
        player.Play();
        isPlaying = true;
        yield return null;

        while (!player.isPrepared) yield return null;

        yield return null;

        image.enabled = true;

        // Keeps waiting while paused or while the app lacks focus, when the player may not be
        // playing. A pending party invite ends the video early so the join flow can continue.
        while (player.isPlaying || isPaused || !Application.isFocused)
        {
            if (PlatformManager.Current.IsInvitedToParty())
                break;

            yield return null;
        }

        player.Stop();
        image.enabled = false;
        ClearVideoTexture();
        MasterAudio.UnpauseEverything();
        isPlaying = false;
    }

    public override void Pause()
    {
        if (player != null)
        {
            isPaused = true;
            player.Pause();
        }
    }

    public override void Resume()
    {
        if (player != null)
        {
            isPaused = false;
            player.Play();
        }
    }

    private void ClearVideoTexture()
    {
        // Releasing frees the render texture's GPU memory along with its last frame.
        var tex = image.texture as RenderTexture;
        if (tex)
            tex.Release();
    }
}

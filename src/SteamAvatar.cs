/*
 * Keeps a Steam user's avatar as a Unity texture. The constructor or Fetch asks the Facepunch
 * Steamworks client for the image, and the asynchronous callback converts the result into a
 * Texture2D stored in currentTexture. currentTexture stays white until the image arrives. It
 * becomes FallbackTexture if the client is missing or the image comes back null.
 */
using System;
using Facepunch.Steamworks;
using UnityEngine;

[Serializable]
public class SteamAvatar {
    [NonSerialized]
    public ulong SteamId;
    public Friends.AvatarSize Size;
    public Texture2D FallbackTexture;

    /// Returns the current loaded texture
    [NonSerialized]
    public Texture2D currentTexture;

    public SteamAvatar(ulong id, Friends.AvatarSize size) {
        SteamId = id;
        Size = size;
        currentTexture = Texture2D.whiteTexture;
        FallbackTexture = Texture2D.whiteTexture;
        if (SteamId > 0)
            this.Fetch(SteamId);
    }

    public void Fetch(ulong steamid) {
        if (steamid == 0) {
            return;
        }
        if (Client.Instance == null) {
            this.ApplyTexture(FallbackTexture);
            return;
        }
        SteamId = steamid;
        // The callback carries the requested id, so OnImage can drop a result whose id has been
        // replaced by a later Fetch.
        Client.Instance.Friends.GetAvatar(Size, SteamId, delegate (Image i) {
            OnImage(i, steamid);
        });
    }

    private void OnImage(Image image, ulong steamid) {
        if (steamid != SteamId) {
            return;
        }
        if (image == null) {
            this.ApplyTexture(FallbackTexture);
            return;
        }
        Texture2D texture2D = new Texture2D(image.Width, image.Height);
        for (int i = 0; i < image.Width; i++) {
            for (int j = 0; j < image.Height; j++) {
                Facepunch.Steamworks.Color pixel = image.GetPixel(i, j);
                // Rows are flipped, so row j is written to Height-1-j, and the 0–255 channels are
                // scaled to 0–1.
                texture2D.SetPixel(i, image.Height - 1 - j, new UnityEngine.Color(pixel.r / 255f, pixel.g / 255f, pixel.b / 255f, pixel.a / 255f));
            }
        }
        texture2D.Apply();
        this.ApplyTexture(texture2D);
    }

    private void ApplyTexture(Texture2D texture) {
        this.currentTexture = texture;
    }
}

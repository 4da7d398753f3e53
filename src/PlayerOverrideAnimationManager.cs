/*
 * Keeps, for each of four player slots, a list of animation clip swaps and applies them to or
 * removes them from the spawned character's AnimatorOverrideController. A swap is registered with
 * AddPlayerOverrideAnimation, keyed by the original clip's name, and holds one replacement per
 * character type. AppplyOverrideAnimForIndex writes the replacement for the current character type
 * into the controller's override pairs and records the clip that was there before.
 * UnAppplyOverrideAnimForIndex puts those recorded clips back, and the Reinit methods undo swaps
 * and then forget them. Before every scene load, all four slots are undone and cleared through an
 * event listener.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class PlayerOverrideAnimationManager : SingletonNoEdit<PlayerOverrideAnimationManager>
{
    [Serializable]
    public class OverrideAnimationList
    {
        /// <summary>
        /// Matched by name, not by reference, against the controller's original clips and against
        /// other entries, so two clips with the same name count as one entry.
        /// </summary>
        public AnimationClip animationName;

        /// <summary>
        /// Monkey, Chifu, Kihong, sand
        /// </summary>
        public AnimationClip[] initialAnimation = new AnimationClip[4];

        /// <summary>
        /// Monkey, Chifu, Kihong, sand
        /// </summary>
        public AnimationClip[] newAnimation = new AnimationClip[4];

        public OverrideAnimationList(AnimationClip original, List<AnimationClip> overrides)
        {
            animationName = original;
            SetNewAnim(overrides);
        }

        public void SetNewAnim(List<AnimationClip> overrides)
        {
            // Any other count leaves the existing replacements untouched.
            // AddPlayerOverrideAnimation already rejects lists that are not four long, so a call
            // through it always replaces all four.
            if (overrides.Count == 4)
            {
                newAnimation[0] = overrides[0];
                newAnimation[1] = overrides[1];
                newAnimation[2] = overrides[2];
                newAnimation[3] = overrides[3];
            }
        }

        /// <summary>
        /// Returns null for any type outside the four cases, and callers skip an entry with a null clip.
        /// </summary>
        public AnimationClip GetNewAnimationForPlayerType(PlayerPrefabType type)
        {
            switch (type)
            {
                case PlayerPrefabType.Monkey:
                    return newAnimation[0];
                case PlayerPrefabType.Chifu:
                    return newAnimation[1];
                case PlayerPrefabType.Kihong:
                    return newAnimation[2];
                case PlayerPrefabType.SandMonk:
                    return newAnimation[3];
            }

            return null;
        }

        public AnimationClip GetInitialAnimationForPlayerType(PlayerPrefabType type)
        {
            // Uses the same type-to-slot mapping as GetNewAnimationForPlayerType. A null result
            // means no first clip was recorded for that type.
            switch (type)
            {
                case PlayerPrefabType.Monkey:
                    return initialAnimation[0];
                case PlayerPrefabType.Chifu:
                    return initialAnimation[1];
                case PlayerPrefabType.Kihong:
                    return initialAnimation[2];
                case PlayerPrefabType.SandMonk:
                    return initialAnimation[3];
            }

            return null;
        }

        /// <summary>
        /// Only the first clip recorded per type is kept. Applying the same swap a second time
        /// finds the replacement already in the controller, and without the null check that
        /// replacement would be stored as the clip to restore, so undoing would change nothing.
        /// </summary>
        public void SetInitialClip(AnimationClip initialClip, PlayerPrefabType playerType)
        {
            switch (playerType)
            {
                case PlayerPrefabType.Monkey:
                    if (initialAnimation[0] == null)
                        initialAnimation[0] = initialClip;
                    break;
                case PlayerPrefabType.Chifu:
                    if (initialAnimation[1] == null)
                        initialAnimation[1] = initialClip;
                    break;
                case PlayerPrefabType.Kihong:
                    if (initialAnimation[2] == null)
                        initialAnimation[2] = initialClip;
                    break;
                case PlayerPrefabType.SandMonk:
                    if (initialAnimation[3] == null)
                        initialAnimation[3] = initialClip;
                    break;
            }
        }
    }


    /// <summary>
    /// One list per player slot 0–3. Entries are added by the controller's playerIdInputs and
    /// applied by playerIndex. The lists only exist after Start has run.
    /// </summary>
    public List<OverrideAnimationList>[] overrideByPlayer = new List<OverrideAnimationList>[4];

    private void Start()
    {
        for (int i = 0; i < 4; i++)
        {
            overrideByPlayer[i] = new List<OverrideAnimationList>();
        }
    }

    private void OnEnable()
    {
        // Undoing every swap before a scene loads puts the controllers' clips back and empties the
        // lists, so swaps do not carry into the next scene.
        EventManager.AddListener(CustomMessage.BeforeSceneLoading, ReinitOverrideAnimForAllPlayer);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, ReinitOverrideAnimForAllPlayer);
    }

    private void Clear()
    {
        for (int i = 0; i < 4; i++)
        {
            overrideByPlayer[i].Clear();
        }
    }

    #region Adding new override animation

    /// <summary>
    /// Ignored for non-player controllers, a null clip or a replacement list that does not hold
    /// exactly four clips. A second call for a clip with the same name updates that entry's
    /// replacements instead of adding a duplicate. Nothing reaches the animator until
    /// AppplyOverrideAnimForIndex runs.
    /// </summary>
    public void AddPlayerOverrideAnimation(Custom2DController controller, AnimationClip animationToOverride, List<AnimationClip> newAnims)
    {
        if (!controller.isPlayer || animationToOverride == null || newAnims == null || newAnims.Count != 4)
            return;

        // The controller's input id picks the list, so it must be 0–3 to index overrideByPlayer.
        int id = controller.playerIdInputs;
        int index = overrideByPlayer[id].FindIndex(a => a.animationName.name.Equals(animationToOverride.name));

        if (index == -1)
            overrideByPlayer[id].Add(new OverrideAnimationList(animationToOverride, newAnims));
        else
            overrideByPlayer[id][index].SetNewAnim(newAnims);
    }

    /// <summary>
    /// Finds the spawned controller for the hardware slot, then drops the entry from the list for
    /// that controller's input id. The animator is not touched, which is why
    /// ReinitOverrideAnimForPlayerIndex undoes the swap first.
    /// </summary>
    public void RemovePlayerOverrideAnimation(int playerIndex, AnimationClip animationToOverride)
    {
        Custom2DController controller = PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer;

        if (!controller.isPlayer || animationToOverride == null)
            return;

        int id = controller.playerIdInputs;
        int index = overrideByPlayer[id].FindIndex(a => a.animationName.name.Equals(animationToOverride.name));
        if (index != -1)
            overrideByPlayer[id].RemoveAt(index);
    }

    #endregion Adding new override animation

    #region Apply/Remove override animation

    /// <summary>
    /// Reads the controller's current override pairs, swaps in each registered entry's replacement
    /// for the character type, then writes all pairs back at once. Returns early when nothing is
    /// registered or when the runtime controller is not an AnimatorOverrideController.
    /// </summary>
    public void AppplyOverrideAnimForIndex(int playerIndex)
    {
        if (overrideByPlayer[playerIndex].Count == 0)
            return;

        Custom2DController controller = PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer;
        PlayerPrefabType playerType = controller.GetPlayerPrefabType();
        AnimatorOverrideController animator = controller.Animator.runtimeAnimatorController as AnimatorOverrideController;
        if (animator == null)
            return;

        List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        // GetOverrides fills the list with one pair per original clip: Key is the original and
        // Value is its current override.
        animator.GetOverrides(overrides);

        foreach (OverrideAnimationList animToOverride in overrideByPlayer[playerIndex])
        {
            AnimationClip anim = animToOverride.GetNewAnimationForPlayerType(playerType);
            // A missing replacement for this type skips only this entry; the other swaps are
            // still applied.
            if (anim == null)
                continue;

            // Entries whose clip name is not among the controller's originals are skipped without
            // error.
            int index = overrides.FindIndex(a => a.Key.name.Equals(animToOverride.animationName.name));
            if (index != -1)
            {
                // Example: original Jump is currently overridden by JumpA, and the entry replaces
                // Jump with JumpB for Monkey. JumpA is recorded as Monkey's initial clip, and the
                // pair becomes (Jump, JumpB).
                AnimationClip initialAnim = overrides[index].Value;
                overrides[index] = new KeyValuePair<AnimationClip, AnimationClip>(overrides[index].Key, anim);

                animToOverride.SetInitialClip(initialAnim, playerType);
            }
        }

        animator.ApplyOverrides(overrides);
        controller.Animator.runtimeAnimatorController = animator;
    }

    /// <summary>
    /// Inverse of the apply step: for each entry it restores the recorded first clip, or only for
    /// the entry whose original clip is specificanimation. Entries stay registered and their
    /// recorded clips are kept.
    /// </summary>
    public void UnAppplyOverrideAnimForIndex(int playerIndex, AnimationClip specificanimation = null)
    {
        // Also returns when the hardware slot for this index is null.
        if (overrideByPlayer[playerIndex].Count == 0 || PlayerNetSpawner.hardwareController[playerIndex] == null)
            return;

        Custom2DController controller = PlayerNetSpawner.hardwareController[playerIndex].spawnedPlayer;
        PlayerPrefabType playerType = controller.GetPlayerPrefabType();
        AnimatorOverrideController animator = controller.Animator.runtimeAnimatorController as AnimatorOverrideController;
        if (animator == null)
            return;

        List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
        animator.GetOverrides(overrides);

        foreach (OverrideAnimationList animToOverride in overrideByPlayer[playerIndex])
        {
            // Compared by reference, unlike the name matching used elsewhere.
            if (specificanimation != null && specificanimation != animToOverride.animationName)
                continue;

            AnimationClip anim = animToOverride.GetInitialAnimationForPlayerType(playerType);
            // Skips the entry if the type has no recorded first clip, for example
            // when the override was never applied.
            if (anim == null)
                continue;

            // Restores into the pair whose original clip has the entry's name. For example, (Jump,
            // JumpB) becomes (Jump, JumpA) again.
            int index = overrides.FindIndex(a => a.Key.name.Equals(animToOverride.animationName.name));
            if (index != -1)
            {
                AnimationClip initialAnim = overrides[index].Value;
                overrides[index] = new KeyValuePair<AnimationClip, AnimationClip>(overrides[index].Key, anim);
            }
        }

        animator.ApplyOverrides(overrides);
        controller.Animator.runtimeAnimatorController = animator;
    }

    /// <summary>
    /// Undoes, then forgets: with no clip, every swap for the slot; with a clip, only that one,
    /// removed by name. The order matters, because undoing needs the entries' recorded first clips,
    /// which are gone once the entry is removed.
    /// </summary>
    public void ReinitOverrideAnimForPlayerIndex(int playerIndex, AnimationClip specificanimation = null)
    {
        if (specificanimation == null)
        {
            UnAppplyOverrideAnimForIndex(playerIndex, null);
            overrideByPlayer[playerIndex].Clear();
        }
        else
        {
            UnAppplyOverrideAnimForIndex(playerIndex, specificanimation);
            RemovePlayerOverrideAnimation(playerIndex, specificanimation);
        }
    }

    /// <summary>
    /// Handler for the BeforeSceneLoading event; the event payload is not read. Runs the full
    /// undo-and-clear for slots 0 to 3.
    /// </summary>
    private void ReinitOverrideAnimForAllPlayer(object obj = null)
    {
        for (int i = 0; i < 4; i++)
        {
            ReinitOverrideAnimForPlayerIndex(i, null);
        }
    }

    #endregion
}

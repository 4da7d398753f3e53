/*
 * Stores the MasterAudio custom event names for soul actions. ShootSound fires the per-player
 * shoot event on the controller's soul sound object. It picks the event by playerIdInputs 0 to 3;
 * a null controller or any other id plays nothing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PlayerSoulSounds : MonoBehaviour
{
    public PlaySoundAndChangeVolume soundDuringSlide;

    /// <summary>
    /// Both elastic events default to the same event name.
    /// </summary>
    public string onPullElastic = "BB_SL_Flex_In";
    public string onElasticJump = "BB_SL_Flex_In";

    public string onSoulStartGrowing = "BB_SL_Fly_Start";
    public string onSoulFirstStartGrowingOneShot = "GPE_SoulGlider_Inflate";

    public string onSoulStopGrowing = "BB_SL_Fly_Stop";
    public string onSoulLand = "BB_SL_Imp_Hvy";
    public string onSoulCol = "BB_SL_Imp_Lgt";

    public string onSoulShoot_P1 = "BB_SL_Shoot_P1";
    public string onSoulShoot_P2 = "BB_SL_Shoot_P2";
    public string onSoulShoot_P3 = "BB_SL_Shoot_P3";
    public string onSoulShoot_P4 = "BB_SL_Shoot_P4";

    public void ShootSound(PlayerControllerCustom controller)
    {
        if (controller)
        {
            // Id 0 maps to the P1 event, 1 to P2, 2 to P3 and 3 to P4.
            switch(controller.playerIdInputs)
            {
                case 0:
                    MasterAudio.FireCustomEvent(onSoulShoot_P1, controller.underworldSoul.sounds.gameObject, "soul shoot p1");
                    break;
                case 1:
                    MasterAudio.FireCustomEvent(onSoulShoot_P2, controller.underworldSoul.sounds.gameObject, "soul shoot p2");
                    break;
                case 2:
                    MasterAudio.FireCustomEvent(onSoulShoot_P3, controller.underworldSoul.sounds.gameObject, "soul shoot p3");
                    break;
                case 3:
                    MasterAudio.FireCustomEvent(onSoulShoot_P4, controller.underworldSoul.sounds.gameObject, "soul shoot p4");
                    break;
                default:
                    break;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Audio
{
    // VARIANT sound-id containers: every one of them is "index into SFXHeader.Sounds" passed to AudioManager.PlaySound(int)
    public enum SoundIDs { BoulderHit, GenericSFX_GMedaddyslimeblowup, GenericSFX_GMedaddyslimecrushprep, GenericSFX_GMedaddyslimehop, GenericSFX_GMedaddyslimeslimerelease, Spit, INVENTORY_MOVE, INVENTORY_SELECT, INVENTORY_SHOW }   // DaddySlime.cs (int), Inventory.cs (uint)
    public class SoundBank { public enum GameAudio { FireBall_2, FlyingGhostAttack, PaddleBounce_1, Paddle_BALLIN, PowerUp_4, Switch_1, WARP_ENTER, Wind_1, ball_invigoration } }   // Paddle.cs
    public enum AudioDefinitions { UI_MENU_ACCEPT_BLEEP, UI_MENU_CANCEL_BLEEP, UI_MENU_MOVE_CURSOR, UI_TITLE_APPEAR, UI_TITLE_HIT, UI_TITLE_IMPACT }   // MainMenu.cs
    public enum eAudioSound { EYEOFBEHOLDER_DEAD, EYEOFBEHOLDER_LASER, EYEOFBEHOLDER_LASER_START, EYEOFBEHOLDER_STONE, KNIGHT_DEAD }   // EyeOfBeholder.cs, Knight.cs
    public static class Sfx { public const int Boss_Evil_Eye_Dead = 0, Pickup_Amulet = 0, Pickup_Coin = 0, Pickup_Key = 0, Pickup_Life = 0, Pickup_Penalty = 0, Pickup_Potion = 0; }   // EyeBall.cs, Pickup.cs (no cast)
    public enum SoundId { GRIMREAPER_BLOWUP, GRIMREAPER_DEFLECT, GRIMREAPER_POINT, GRIMREAPER_SLASH }   // GrimReaper.cs
    public static class SfxEnums { public const int GATE_OPENING = 0; }          // Door.cs (no cast)
    public static class SOUNDS { public const int sfx_door = 0, sfx_options_value_mod = 0; }   // VillageDoor.cs, SettingsControlValue.cs (no cast)
    public static class Sounds { public const int GUI_CountPoints = 0; }         // VillageiroHUD.cs (no cast)
    public class Sound { public enum Sounds { Knead } }                          // NPC.cs
    public static class Music { public const string BGM_LevelComplete = ""; }    // VillageiroHUD.cs -> PlayMusic(string, bool)

    public class AudioManager
    {
        public enum Sounds { MENU_BACK, MENU_CLICK, MENU_DISPLACEMENT }   // VARIANT (HelpandOptions.cs)
        public static AudioManager Singleton { get { return null; } }
        public void Init(string[] i_soundList) { }
        public void Tick(GameTime i_gameTime) { }
        public void PlaySound(int i_soundId) { }
        public void PlayMusic(string i_sMusic, bool i_bLoop) { }
        public bool IsMusicPlaying { get { return false; } }
        public void PauseAllSounds() { }
        public void ResumeAllSounds() { }
        public void StopAllSounds(bool i_bImmediate) { }
        public float MusicDimVolume { get; set; }
        public float SoundVolume { get; set; }
        public float MusicVolume { get; set; }
    }
}

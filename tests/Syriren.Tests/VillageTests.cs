using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.DialogSystem;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;
using Syriren.Game;
using Syriren.Game.Actor;
using Syriren.Game.Data;
using Syriren.Game.Menu;
using Xunit;

namespace Syriren.Tests
{
    public class VillageTests
    {
        /// <summary>
        /// This is the repair-state index of house 2, used with m_repairStates.
        /// </summary>
        const int HOUSE2 = (int)VillageData.VillageSections.House2;

        /// <summary>
        /// From the title, a fresh save with these coins, then the village as the Intro's success reaches it.
        /// </summary>
        static void StartVillage(GameRunner i_runner, bool i_bSeenMayor, float i_fCoins)
        {
            MainMenuTests.PressStart(i_runner);
            // Resetting the save clears any repairs or earlier visits before the coins are set.
            GameInfo.Singleton.Save.Reset();
            GameInfo.Singleton.Coins = i_fCoins;
            EnterVillage(i_runner, i_bSeenMayor);
        }

        /// <summary>
        /// A quest on Normal that has just left the Intro (world 0, out of any world, the save as the test made it):
        /// LevelInfoData goes to the village. The plain villagers NPCSpawner scatters are sent home so that none
        /// stands in the way.
        /// </summary>
        static void EnterVillage(GameRunner i_runner, bool i_bSeenMayor)
        {
            GameInfo l_info = GameInfo.Singleton;
            // This mirrors the state on leaving the Intro, so GotoLevel(true) resolves to the
            // village. ResetLives runs after the difficulty is set, so the lives match Normal.
            l_info.Save.m_difficulty = (int)GameInfo.DifficultyLevels.Normal;
            l_info.ResetLives();
            l_info.OnIntroLevel = false;
            l_info.CurrentWorld = 0;
            l_info.CurrentLevel = 0;
            l_info.SeenMayorIntro = i_bSeenMayor;
            LevelInfoData.GotoLevel(true);
            WaitForVillage(i_runner);
        }

        static void WaitForVillage(GameRunner i_runner)
        {
            // The village counts as ready only when its playfield is loaded, the HUD is idle and
            // the context manager is ready. Until then, objects may be missing or input ignored.
            i_runner.Until(() => i_runner.ActiveContext is Scene2d l_scene && l_scene.PlayfieldPath.EndsWith("Village")
                && LevelTests.HudState(i_runner) == "StateIdle" && Syriren.Engine.Context.ContextManager.Singleton().Ready, 15f, "the village");
            // Villagers of type Unknown are deactivated so none of them blocks a tile the tests
            // walk through.
            foreach (NPC l_villager in LevelTests.Objects<NPC>().Where(n => n.NPCType == (int)NPCDialogData.NPCType.Unknown))
            {
                l_villager.Active = false;
            }
        }

        static TileActorPlayer Player
        {
            get { return LevelTests.Objects<TileActorPlayer>().Single(); }
        }

        static Vector2 Tile(TileActor i_actor)
        {
            // The current tile is private, so it is read through reflection.
            return (Vector2)Private.Get(i_actor, "m_vCurrentTilePosition");
        }

        /// <summary>Puts Cyrus on a tile (as the scene's position would), idle and facing up.</summary>
        static void PlaceOn(int i_x, int i_y)
        {
            TileActorPlayer l_player = Player;
            // Tiles are 8 px. A tile maps to the position (8x+7, 8y+4), so tile (7,26) gives
            // (63,212), as asserted further down.
            l_player.Position2D = new Vector2(8 * i_x + 7, 8 * i_y + 4);
            // Reset leaves him idle and facing up on the new position, dropping any step in
            // progress.
            l_player.Reset();
        }

        /// <summary>Presses a direction key i_iCount times, each time until the step it started is over.</summary>
        static void Walk(GameRunner i_runner, Keys i_key, int i_iCount)
        {
            TileActorPlayer l_player = Player;
            for (int i = 0; i < i_iCount; ++i)
            {
                i_runner.Press(i_key);
                // A step is over once the current tile equals the target tile. Each press must
                // wait for that, or the next press would be lost mid-step.
                i_runner.Until(() => Tile(l_player) == (Vector2)Private.Get(l_player, "m_vTargetPosition"), 2f, "the step");
            }
            // Two more frames let the last step settle before the caller reads the tile or
            // direction.
            i_runner.Frames(2);
        }

        static Dialog DialogBox
        {
            get { return Scene2d.Active.DialogBox; }
        }

        static string DialogText()
        {
            // Every line of every page is joined, so one string stands for the whole current text.
            List<List<string>> l_pages = (List<List<string>>)Private.Get(DialogBox, "m_pages");
            return string.Join(" ", l_pages.SelectMany(p => p));
        }

        /// <summary>Presses J (accept) facing a villager until he speaks: between his idle animations.</summary>
        static void TalkTo(GameRunner i_runner)
        {
            // At most ten presses. A press made during an idle animation may not start the dialog.
            for (int i = 0; i < 10 && !DialogBox.IsPlaying; ++i)
            {
                i_runner.Press(Keys.J);
            }
            Assert.True(DialogBox.IsPlaying, "he speaks");
        }

        /// <summary>
        /// Accepts page after page (the first choice when there is one) until the dialog ends; returns every text
        /// shown. J: on a keyboard Enter also pauses.
        /// </summary>
        static List<string> TalkThrough(GameRunner i_runner)
        {
            List<string> l_texts = new List<string>();
            // At most 40 presses. A page can stay the same across several presses, so only changed
            // text is recorded.
            for (int i = 0; i < 40 && DialogBox.IsPlaying; ++i)
            {
                string l_text = DialogText();
                if (l_texts.Count == 0 || l_texts[l_texts.Count - 1] != l_text)
                {
                    l_texts.Add(l_text);
                }
                i_runner.Press(Keys.J);
            }
            Assert.False(DialogBox.IsPlaying, "the dialog ends");
            return l_texts;
        }

        static string Loc(int i_id, params object[] i_args)
        {
            // The localised string is a format string, filled in the same way the game shows it.
            return string.Format(Syriren.Engine.System.Localisation.LocManager.Singleton.GetString(i_id), i_args);
        }

        [Fact]
        public void TheMayorWelcomesCyrusWhoRebuildsAHouseAndWalksOutToTheWorldMap()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartVillage(l_runner, false, 1200f);

                // first visit: two tiles below the mayor, who speaks; that is saved
                TileActorPlayer l_player = Player;
                NPC l_mayor = LevelTests.Objects<NPC>().Single(n => n.Name == "Mayor");
                // Two tiles is 16 px below the mayor.
                Assert.Equal(l_mayor.Position2D + new Vector2(0, 16), l_player.Position2D);
                l_runner.Until(() => DialogBox.IsPlaying, 3f, "the mayor");
                Assert.Equal(Loc(59), DialogText());
                TalkThrough(l_runner);
                SaveGame l_save = l_runner.ReadSave();
                Assert.True(l_save.m_bSeenMayorIntro);
                // Hearing the mayor unlocks world 1 and saves it.
                Assert.Equal(1, l_save.m_iUnlockedWorld);

                // right along the square, then up to the mason, who stops him
                Walk(l_runner, Keys.Right, 4);
                Walk(l_runner, Keys.Up, 4);
                Assert.Equal(new Vector2(30, 16), Tile(l_player));

                // he asks for the mayor's house; yes: 999 coins, his thanks and a rampart
                TalkTo(l_runner);
                List<string> l_texts = TalkThrough(l_runner);
                // The mason asks, names the 999 price, takes it, then thanks and gives the
                // rampart. Coins go from 1200 - 999 to 201.
                Assert.Equal(new[] { Loc(79), Loc(53, 999), Loc(90), Loc(67), Loc(70) }, l_texts);
                Assert.Equal(201f, GameInfo.Singleton.Coins);
                Assert.Equal(3, GameInfo.Singleton.RampartHP);
                Assert.True(GameInfo.Singleton.Save.m_repairStates[(int)VillageData.VillageSections.Mayor]);

                // the road's end takes him to the world map, with a save
                PlaceOn(31, 55);
                Walk(l_runner, Keys.Down, 3);
                l_runner.Until(() => l_runner.ActiveContext is WorldMap, 5f, "the world map");
                l_save = l_runner.ReadSave();
                Assert.True(l_save.m_repairStates[(int)VillageData.VillageSections.Mayor]);
                Assert.Equal(3, l_save.m_iRampartHP);
                Assert.Equal(201f, l_save.m_fCoins);
            }
        }

        [Fact]
        public void ComingBackOutOfARebuiltHouseLeavesCyrusInItsDoorwayFacingDown()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                MainMenuTests.PressStart(l_runner);
                GameInfo.Singleton.Save.m_repairStates[HOUSE2] = true;
                EnterVillage(l_runner, true);

                // rebuilt: its layers, its door, and its woman moved in
                Playfield l_playfield = Scene2d.Active.Playfield;
                // Each rebuilt section shows one layer of a pair and hides the other: 26/27 and
                // 47/48 here.
                Assert.False(l_playfield.GetTileLayer(26).Hidden);
                Assert.True(l_playfield.GetTileLayer(27).Hidden);
                Assert.False(l_playfield.GetTileLayer(47).Hidden);
                Assert.True(l_playfield.GetTileLayer(48).Hidden);
                Assert.True(Scene2d.Active.GetGameObject2dByName("House2Door").Active);
                // The woman is inactive in the village because she now appears inside the house.
                Assert.False(Scene2d.Active.GetGameObject2dByName("VillagerWoman").Active);

                // up into the doorway: the door opens and the house is pushed over the village
                PlaceOn(7, 27);
                l_runner.Press(Keys.Up);
                // The interior is opened on top of the village, so two scenes are open at once.
                l_runner.Until(() => Scene2d.OpennedScenes == 2 && Scene2d.Active.PlayfieldPath.EndsWith("Interior")
                    && Syriren.Engine.Context.ContextManager.Singleton().Ready, 6f, "the house");
                // The interior holds exactly one NPC, the woman.
                Assert.Equal("VillagerWoman", LevelTests.Objects<NPC>().Single().Name);

                // down into the doorway's trigger: back out, in the doorway, facing the village
                Walk(l_runner, Keys.Down, 2);
                l_runner.Until(() => Scene2d.OpennedScenes == 1 && Syriren.Engine.Context.ContextManager.Singleton().Ready, 6f, "the village");
                TileActorPlayer l_player = Player;
                Assert.Equal(new Vector2(7, 26), Tile(l_player));
                // Tile (7,26) maps to (8*7+7, 8*26+4) = (63,212).
                Assert.Equal(new Vector2(63, 212), l_player.Position2D);
                Assert.Equal(TileActor.PlayerDirection.Down, l_player.Direction);

                // out of the doorway and up again: the door opens again
                Walk(l_runner, Keys.Down, 1);
                Assert.Equal(new Vector2(7, 27), Tile(l_player));
                l_runner.Press(Keys.Up);
                l_runner.Until(() => Scene2d.OpennedScenes == 2, 4f, "the house again");
            }
        }

        [Fact]
        public void WallsAndVillagersStopCyrusWhereTheWayIsFree()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartVillage(l_runner, true, 0f);
                TileActorPlayer l_player = Player;

                // under the mayor's house: its wall, even where only one of his two tiles would touch it
                PlaceOn(25, 14);
                // Tile (25,14) is blocked going up even though only part of him is under the wall.
                Walk(l_runner, Keys.Up, 1);
                Assert.Equal(new Vector2(25, 14), Tile(l_player));
                // Going left along the wall is still free, so two steps reach (23,14).
                Walk(l_runner, Keys.Left, 2);
                Assert.Equal(new Vector2(23, 14), Tile(l_player));

                // under the mason: he is in the way
                PlaceOn(30, 16);
                Walk(l_runner, Keys.Up, 1);
                Assert.Equal(new Vector2(30, 16), Tile(l_player));
                // A blocked step still turns him toward the obstacle.
                Assert.Equal(TileActor.PlayerDirection.Up, l_player.Direction);

                // the trees at the village's edge
                PlaceOn(2, 42);
                Walk(l_runner, Keys.Left, 1);
                Assert.Equal(new Vector2(2, 42), Tile(l_player));
                Assert.Equal(TileActor.PlayerDirection.Left, l_player.Direction);
            }
        }

        [Fact]
        public void DonationsShortOfCoinsAreRefusedAndTheBuilderSellsOneRampartAtATime()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartVillage(l_runner, true, 200f);

                // the woman of house 2 wants 250: "come back later"
                PlaceOn(12, 28);
                Walk(l_runner, Keys.Left, 1);
                TalkTo(l_runner);
                // 200 coins is short of 250, so the last line refuses and keeps the coins.
                Assert.Equal(new[] { Loc(84), Loc(53, 250), Loc(54, 250) }, TalkThrough(l_runner));

                // the mason wants 999 for the mayor's house, and says it his way
                PlaceOn(30, 16);
                TalkTo(l_runner);
                Assert.Equal(new[] { Loc(79), Loc(53, 999), Loc(55) }, TalkThrough(l_runner));
                Assert.Equal(200f, GameInfo.Singleton.Coins);
                // No refused donation marks any section as repaired.
                Assert.DoesNotContain(true, GameInfo.Singleton.Save.m_repairStates);

                // the builder at the road sells a rampart for 150, then waits for it to break
                PlaceOn(35, 51);
                TalkTo(l_runner);
                // 200 - 150 leaves 50, and the rampart is set to 3 HP.
                Assert.Equal(new[] { Loc(56), Loc(52, 150), Loc(58) }, TalkThrough(l_runner));
                Assert.Equal(50f, GameInfo.Singleton.Coins);
                Assert.Equal(3, GameInfo.Singleton.RampartHP);
                TalkTo(l_runner);
                // While the rampart stands, the builder only says one line and takes nothing.
                Assert.Equal(new[] { Loc(57) }, TalkThrough(l_runner));
                Assert.Equal(50f, GameInfo.Singleton.Coins);
            }
        }

        [Fact]
        public void TheLastRepairEvenWithoutARewardLineStartsTheFinale()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                MainMenuTests.PressStart(l_runner);
                for (int i = 0; i < GameInfo.Singleton.Save.m_repairStates.Length; ++i)
                {
                    // Every section but the tent is marked repaired, so the tent is the last
                    // repair.
                    GameInfo.Singleton.Save.m_repairStates[i] = i != (int)VillageData.VillageSections.Tent;
                }
                EnterVillage(l_runner, true);
                // One coin is exactly the tent's price, shown as Loc(53, 1).
                GameInfo.Singleton.Coins = 1f;
                // Magic starts at 10 so that the potion filling it to 100 can be seen.
                GameInfo.Singleton.Magic = 10f;

                // the homeless man's tent, for his coin: his reward (a full potion) has no line of its own
                PlaceOn(54, 10);
                Walk(l_runner, Keys.Left, 1);
                TalkTo(l_runner);
                // The reward has no line of its own, yet the finale must still start.
                Assert.Equal(new[] { Loc(77), Loc(53, 1), Loc(88), Loc(66) }, TalkThrough(l_runner));
                Assert.Equal(100f, GameInfo.Singleton.Magic);

                // then the fade, the whole village rebuilt, Cyrus before the mayor, who thanks him
                l_runner.Until(() => DialogBox.IsPlaying, 5f, "the mayor's thanks");
                Assert.Equal(new[] { Loc(64), Loc(65) }, TalkThrough(l_runner));
                // Layers 14 and 15 show the fully rebuilt village.
                Assert.False(Scene2d.Active.Playfield.GetTileLayer(14).Hidden);
                Assert.True(Scene2d.Active.Playfield.GetTileLayer(15).Hidden);
                // After the finale's fade he stands on tile (26,19), before the mayor.
                Assert.Equal(new Vector2(26, 19), Tile(Player));
                Assert.True(GameInfo.Singleton.Save.m_amuletPickedUp[2]);
                Assert.True(Syriren.Engine.System.Achievements.AchievementManager.Singleton.Achievements[(int)AchievementsData.AchievementID.GoodSamaritan].Unlocked);
            }
        }
    }
}

/*
 * Drives a talking villager on the tile map. It idles, now and then plays a random idle animation,
 * and when a conversation starts it turns toward the player and picks one line from its type and
 * the save state. GetLineToSay chooses between mayor lines, village repair requests, rampart
 * building and looping chatter. It returns an empty string when there is nothing to say, which
 * HasSomethingToSay relies on. Coin requests go on through a chain of dialog callbacks: price
 * question, payment, thanks, reward and the all-repaired check. Each callback plays the next line
 * with the controller kept from StartDialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.DialogSystem;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;
using Syriren.Engine.System;
using Syriren.Engine.System.Localisation;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Controller;
using Syriren.Game.Data;
using Syriren.System.FSM;
using Syriren.Engine.Audio;
using Syriren.Engine.System.Achievements;
using Syriren.Game.Shop;

namespace Syriren.Game.Actor
{
    public class NPC : TileActor
    {
        /// <summary>
        /// Stored as the enum but exposed as int through NPCType so the editor's EnumTypeConverter
        /// can show it; the setter casts any int without checking it against the enum.
        /// </summary>
        private NPCDialogData.NPCType m_npcType = NPCDialogData.NPCType.Npc01;
        [Category("Class"),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class),
        Description("Type of npc(mainly for dialogs)"),
        TypeConverter(typeof(EnumTypeConverter)),
        EnumType(typeof(NPCDialogData.NPCType))]
        public int NPCType
        {
            get
            {
                return (int)m_npcType;
            }
            set
            {
                m_npcType = (NPCDialogData.NPCType)value;
            }
        }

        /// <summary>
        /// Index into SaveGame.m_repairStates and VillageData.ms_sSectionInfo for this NPC's repair
        /// request; exposed as int for the editor like NPCType.
        /// </summary>
        VillageData.VillageSections m_villageRepairPart = VillageData.VillageSections.None;
        [EnumType(typeof(VillageData.VillageSections)),
        TypeConverter(typeof(EnumTypeConverter)),
        GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class),
        Category("Class"),
        Description("Part to repair in village")]
        public int RepairPart
        {
            get
            {
                return (int)m_villageRepairPart;
            }
            set
            {
                m_villageRepairPart = (VillageData.VillageSections)value;
            }
        }

        /// <summary>
        /// Index of the next line in CHATTYLINES[NPCType]; only StartDialog advances it, and it
        /// wraps back to 0 after the last line.
        /// </summary>
        int m_iCurrentChattyLine = 0; // for now, just loop thru them

        /// <summary>
        /// Range in seconds for the random wait before the next idle animation, drawn in Init and
        /// again each time an idle animation starts.
        /// </summary>
        private const int NPC_DELAY_MIN_IDLE = 5;
        private const int NPC_DELAY_MAX_IDLE = 10;

        /// <summary>
        /// Conversation controller set in StartDialog; the dialog callbacks pass it to every
        /// follow-up line and drop it when a chain ends.
        /// </summary>
        MainController m_controller;

        /// <summary>
        /// Number of extra idle animations after GetBaseIdleAnim; with 0 the idle timer never runs
        /// and StatePlay is never entered.
        /// </summary>
        int m_nbIdles = 0;
        [Description("Number of idle animations")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        public int NumberIdles
        {
            get { return m_nbIdles; }
            set { m_nbIdles = value; }
        }

        /// <summary>
        /// Seconds left before StateIdle switches to StatePlay.
        /// </summary>
        float m_fIdleTimer;

        /// <summary>
        /// True only between Enter and Exit of StateIdle, so HasSomethingToSay is false while
        /// playing an idle animation or talking.
        /// </summary>
        bool m_bReadyToTalk = false;

        bool m_bVisible = true;
        /// <summary>
        /// A hidden NPC reports itself inactive even when the base flag is set; the setter only
        /// changes the base flag, so Visible must be restored separately.
        /// </summary>
        public override bool Active
        {
            get { return base.Active && Visible; }
            set { base.Active = value; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        #region Init & Reset
        public override void Init()
        {
            base.Init();

            Animator.CurrentAnimation = 0;

            // Each NPC draws its own first idle delay in the 5 to 10 second range.
            m_fIdleTimer = SyrirenMath.GetRandom(NPC_DELAY_MIN_IDLE, 
                NPC_DELAY_MAX_IDLE);
        }

        public override void Reset()
        {
            // Cleared before the base reset; it becomes true again when the idle state is entered.
            m_bReadyToTalk = false;
            base.Reset();
        }
        #endregion Init & Reset

        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        /// <summary>
        /// True when this NPC still has a repair to ask for: its type is not Npc01, its RepairPart
        /// is not the Ramp section, and the save still marks that part unrepaired. The ramp is left
        /// to the RampBuilder branch of GetLineToSay.
        /// </summary>
        bool OnRepairLine()
        {
            if (NPCType != (int)NPCDialogData.NPCType.Npc01)
            {
                SaveGame save = GameInfo.Singleton.Save;
                if (RepairPart != (int)VillageData.VillageSections.Ramp &&
                    !save.m_repairStates[RepairPart]) // not built yet
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the line for the current state and fills the out values. A callback and
        /// i_bWillHaveMoreToSay are set only for lines that lead to a payment question, and
        /// i_choices is always left null. Npc01 always gets an empty string. With
        /// i_incrementChattyLine false the call only peeks and leaves the chatty index as it was.
        /// </summary>
        string GetLineToSay(bool i_incrementChattyLine,
            out List<string> i_choices, out Dialog.DialogChoiceCallback i_choiceCallback,
            out bool i_bWillHaveMoreToSay)
        {
            // output
            string szLine = "";
            i_choices = null;
            i_bWillHaveMoreToSay = false;
            i_choiceCallback = null;


            if (NPCType != (int)NPCDialogData.NPCType.Npc01)
            {            
                if (NPCType == (int)NPCDialogData.NPCType.MayorRescuable)
                {
                    // Rune.Colors.Count is returned when no child was just saved, which selects
                    // the else branch below.
                    Rune.Colors childColor = NPCDialogData.JustSavedASacredChild();

                    if (childColor != Rune.Colors.Count)
                    {
                        // same line for all
                        if (NPCDialogData.AllChildrenSaved())
                        {
                            return LocManager.Singleton.GetString(62);
                        }
                        // in general
                        else if (NPCDialogData.GetNbChildrenSaved() < 3)
                        {
                            // The child's colour index selects a localised name from CHILD_COLORS,
                            // which is put into the format string; for example with 2 children
                            // saved the count is below 3 and this line is used.
                            return string.Format(LocManager.Singleton.GetString(60), LocManager.Singleton.GetString(NPCDialogData.CHILD_COLORS[(int)(childColor)]));
                        }
                        // finished saving children
                        else
                        {
                            return string.Format(LocManager.Singleton.GetString(61), LocManager.Singleton.GetString(NPCDialogData.CHILD_COLORS[(int)(childColor)]));
                        }
                    }
                    // not saved a child
                    else
                    {
                        // If the intro was seen and not all children are saved, nothing is
                        // returned here and the mayor falls through to the repair and chatty lines
                        // below.
                        if (!GameInfo.Singleton.SeenMayorIntro)
                        {
                            return LocManager.Singleton.GetString(59);
                        }
                        else if (NPCDialogData.AllChildrenSaved())
                        {
                            return LocManager.Singleton.GetString(63);
                        }
                        // if not finishing the rescue..
                    }
                }

                // Repair requests win over chatter; the callback opens the price question once
                // this line is done, and the flag marks that another line follows.
                if (OnRepairLine())
                {
                    szLine = LocManager.Singleton.GetString(
                        NPCDialogData.HELPLINES[NPCType]);
                    i_choiceCallback = new Dialog.DialogChoiceCallback(DoneRepairLineCallback);
                    i_bWillHaveMoreToSay = true;
                }
                else
                {
                    // npc 6 is build ramps npc!
                    if (NPCType == (int)NPCDialogData.NPCType.RampBuilder)
                    {
                        // While the rampart has HP the builder gives a fixed line with no
                        // callback; at 0 HP it offers to rebuild for RAMPART_PRICE.
                        if (GameInfo.Singleton.RampartHP > 0)
                        {
                            return LocManager.Singleton.GetString(57);
                        }

                        // need more again
                        i_choiceCallback = new Dialog.DialogChoiceCallback(BuildRampartCallback);
                        i_bWillHaveMoreToSay = true;
                        return LocManager.Singleton.GetString(56);
                    }

                    // Types with an empty CHATTYLINES entry keep szLine empty and so have nothing
                    // to say. Example: with three lines and the index at 2, speaking moves the
                    // index to 3, which wraps to 0.
                    if (NPCDialogData.CHATTYLINES[NPCType].Length > 0)
                    {
                        szLine = LocManager.Singleton.GetString(
                            NPCDialogData.CHATTYLINES[NPCType][m_iCurrentChattyLine]);
                        if (i_incrementChattyLine)
                        {
                            ++m_iCurrentChattyLine;
                            if (m_iCurrentChattyLine >= NPCDialogData.CHATTYLINES[NPCType].Length)
                            {
                                m_iCurrentChattyLine = 0;
                            }
                        }
                    }
                }

            }

            return szLine;
        }

        /// <summary>
        /// Peeks at the line without advancing the chatty index; an NPC outside the idle state, or
        /// one whose line would be empty, reports nothing.
        /// </summary>
        public bool HasSomethingToSay()
        {
            List<string> choices = null;
            Dialog.DialogChoiceCallback clbk = null;
            bool bWillHaveMoreToSay = false;
            return m_bReadyToTalk && GetLineToSay(false, out choices, out clbk, out bWillHaveMoreToSay) != "";
        }

        /// <summary>
        /// First link of the repair chain: whatever was chosen, it asks the yes/no question with
        /// the section's price, and DonateCallback handles the answer.
        /// </summary>
        void DoneRepairLineCallback(int i_choiceSelected)
        {
            int price = VillageData.ms_sSectionInfo[RepairPart].Price;

            string szMessage = string.Format(LocManager.Singleton.GetString(53),
                price);

            Scene2d.Active.DialogBox.Play(szMessage, m_controller,
                NPCDialogData.GetYesNoChoices(), new Dialog.DialogChoiceCallback(DonateCallback));
        }

        void BuildRampartCallback(int i_choiceSelected)
        {
            string szMessage = string.Format(LocManager.Singleton.GetString(52),
                VillageData.RAMPART_PRICE);

            Scene2d.Active.DialogBox.Play(szMessage, m_controller,
                NPCDialogData.GetYesNoChoices(), new Dialog.DialogChoiceCallback(PayRampartCallback));
        }

        void PayRampartCallback(int i_choiceSelected)
        {
            // Choice 0 is yes; any other answer ends the chain with no further line and leaves
            // m_controller set. Coins are checked before anything is spent, so a short balance
            // only plays the warning with the needed amount.
            if (i_choiceSelected == 0) // yes
            {
                int coinsNeeded = VillageData.RAMPART_PRICE;

                if (GameInfo.Singleton.Coins < coinsNeeded)
                {
                    string szWarningLine = string.Format(LocManager.Singleton.GetString(54),
                        coinsNeeded);
                    Scene2d.Active.DialogBox.Play(szWarningLine, m_controller);
                    m_controller = null;
                    return;
                }

                // else we're good to go!
                Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(58), m_controller);
                // Coins are removed and the rampart built only on this path, after the
                // confirmation line is queued.
                GameInfo.Singleton.Coins -= coinsNeeded;
                GameInfo.Singleton.BuildRampart();
                m_controller = null; // throw away reference!
            }
        }

        void DonateCallback(int i_choiceSelected)
        {
            // Same payment check as PayRampartCallback, but with the section price; for the
            // Builder type its own line replaces the formatted warning.
            if (i_choiceSelected == 0) // yes
            {
                int coinsNeeded = VillageData.ms_sSectionInfo[RepairPart].Price;

                if (GameInfo.Singleton.Coins < coinsNeeded)
                {
                    string szWarningLine = string.Format(LocManager.Singleton.GetString(54),
                        coinsNeeded);
                    if (NPCType == (int)NPCDialogData.NPCType.Builder)
                    {
                        szWarningLine = LocManager.Singleton.GetString(55);
                    }
                    Scene2d.Active.DialogBox.Play(szWarningLine, m_controller);
                    m_controller = null;
                    return;
                }

                // else we're good to go!
                Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(
                    NPCDialogData.THANKLINES[NPCType]), m_controller, null,
                    new Dialog.DialogChoiceCallback(DoneDonateCallback));

                // Marks that DoneDonateCallback's line follows the thank-you line.
                Scene2d.Active.DialogBox.WillHaveMoreToAdd = true;

                // Payment and marking the section repaired in the save happen together; after
                // this, OnRepairLine returns false and this NPC falls back to its chatty lines.
                GameInfo.Singleton.Coins -= coinsNeeded;
                SaveGame save = GameInfo.Singleton.Save;
                save.m_repairStates[RepairPart] = true;
            }
        }

        void DoneDonateCallback(int i_choiceSelected)
        {
            // GetRewardForRepair returns ShopItems.ItemType.Count when the section has no reward;
            // in that case the all-repaired check runs at once and the chain ends here.
            ShopItems.ItemType reward = VillageData.GetRewardForRepair((VillageData.VillageSections)RepairPart);

            if (reward != ShopItems.ItemType.Count)
            {
                if (NPCType == (int)NPCDialogData.NPCType.Builder)
                {
                    Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(67), m_controller, null,
                        new Dialog.DialogChoiceCallback(AppreciationCallback));
                }
                else
                {
                    Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(66), m_controller, null,
                        new Dialog.DialogChoiceCallback(AppreciationCallback));
                }
                Scene2d.Active.DialogBox.WillHaveMoreToAdd = true;
            }
            else
            {
                TestRepairedAllSequence();
                m_controller = null; // throw away reference!
            }
            
        }

        void AppreciationCallback(int i_choiceSelected)
        {
            // Plays the line that matches the reward; RewardCallback then runs the all-repaired
            // check once that line is done.
            ShopItems.ItemType reward = VillageData.GetRewardForRepair((VillageData.VillageSections)RepairPart);            

            switch (reward)
            {
                case ShopItems.ItemType.Key:
                    Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(68), m_controller, null,
                        new Dialog.DialogChoiceCallback(RewardCallback));
                    break;

                case ShopItems.ItemType.ExtraLife:
                    Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(69), m_controller, null,
                        new Dialog.DialogChoiceCallback(RewardCallback));
                    break;

                case ShopItems.ItemType.Rampart:
                    Scene2d.Active.DialogBox.Play(LocManager.Singleton.GetString(70), m_controller, null,
                        new Dialog.DialogChoiceCallback(RewardCallback));
                    break;

                default: // no line for this reward: the last repair still ends the village's rebuilding
                    TestRepairedAllSequence();
                    break;
            }

            

            // The item is given when the reward line is queued, not when it is dismissed.
            ShopItems.GiveItem(reward);

            m_controller = null; // throw away reference!
        }

        void RewardCallback(int i_choiceSelected)
        {
            TestRepairedAllSequence();
        }

        /// <summary>
        /// Scans the save's repair states and stops at the first false one. Only when every section
        /// is repaired does it unlock the achievement and start the all-repaired sequence on each
        /// player object in the active scene.
        /// </summary>
        void TestRepairedAllSequence()
        {
            SaveGame save = GameInfo.Singleton.Save;
            bool bAllRepaired = true;
            for (int i = 0; i < save.m_repairStates.Length && bAllRepaired != false;
                ++i)
            {
                if (save.m_repairStates[i] == false)
                {
                    bAllRepaired = false;
                }                
            }

            if (bAllRepaired)
            {
                foreach (GameObjectLayer.GameObjectData data in Scene2d.Active.GameObject2dList)
                {
                    if (data.m_gameObject is TileActorPlayer)
                    {
                        TileActorPlayer player = (TileActorPlayer)data.m_gameObject;
                        AchievementManager.Singleton.UnlockAchievement((int)AchievementsData.AchievementID.
                            GoodSamaritan);
                        player.StartAllRepairedSequence();
                    }
                }
            }
        }

        /// <summary>
        /// Turns toward the player, plays the chosen line and switches to the conversation state.
        /// direction points from the NPC to the player: a negative Y uses animation 2; otherwise
        /// animation 0 when the vertical gap is larger, else animation 1, flipped when the player
        /// is to the left. Example: (-3, 1) gives animation 1 flipped, and a tie such as (2, 2)
        /// also gives animation 1.
        /// </summary>
        public void StartDialog(TileActorPlayer i_player, MainController i_controller)
        {
            Vector2 direction = i_player.Position2D - Position2D;

            if (direction.Y < 0)
            {
                Animator.CurrentAnimation = 2;
            }
            else
            {
                if (Math.Abs(direction.X) < Math.Abs(direction.Y)) // less than y diff
                {
                    Animator.CurrentAnimation = 0;
                }
                else
                {
                    Animator.CurrentAnimation = 1;
                    Animator.HorizontalFlipped = direction.X < 0;
                }                
            }

            List<string> choices = null;
            Dialog.DialogChoiceCallback clbk = null;
            bool bWillHaveMoreToSay = false;
            string szLine = GetLineToSay(true, out choices,
                out clbk, out bWillHaveMoreToSay);

            // Stored before Play so the callbacks chained from this line can reuse it.
            m_controller = i_controller;
            Scene2d.Active.DialogBox.Play(szLine, m_controller,
                choices, clbk);
            Scene2d.Active.DialogBox.WillHaveMoreToAdd = bWillHaveMoreToSay;

            // Leaving idle clears m_bReadyToTalk, so HasSomethingToSay stays false until the
            // dialog box stops and StateConversation returns to idle.
            m_fsm.ChangeState(new FSM.State(StateConversation));            
        }

        /// <summary>
        /// Index of the first extra idle animation; StatePlay picks among the NumberIdles
        /// animations that start here.
        /// </summary>
        protected virtual int GetBaseIdleAnim()
        {
            return 3;
        }

        public override void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            base.StateIdle(i_stateStep, i_gameTime);

            switch (i_stateStep)
            {
                // Enter
                case FSM.StateStep.Enter:

                    m_bReadyToTalk = true;

                    // WalkingNPC keeps its facing and sets its own animation in its StateIdle
                    // override.
                    if (!(this is WalkingNPC))
                    {
                        // Looking down initially!
                        Animator.CurrentAnimation = 0;
                    }
                    
                    break;

                // Run
                case FSM.StateStep.Update:
                    // Skipped when a state change is already pending this frame, so the timer
                    // can't start a second transition.
                    if (!m_fsm.ChangedState)
                    {
                        // idle anim
                        if (NumberIdles > 0)
                        {
                            m_fIdleTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                            if (m_fIdleTimer <= 0)
                            {
                                // The timer is set again before leaving, so the next countdown is
                                // ready when idle is entered again.
                                m_fIdleTimer = SyrirenMath.GetRandom(NPC_DELAY_MIN_IDLE,
                                    NPC_DELAY_MAX_IDLE);
                                m_fsm.ChangeState(new FSM.State(StatePlay));
                                return;
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Exit:
                    m_bReadyToTalk = false;
                    break;
            }

        }

        public void StatePlay(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                // Enter
                case FSM.StateStep.Enter:

                    // Picks a random animation from the NumberIdles animations that start at
                    // GetBaseIdleAnim.
                    Animator.CurrentAnimation = GetBaseIdleAnim() +
                        SyrirenMath.GetRandom(0, NumberIdles - 1);

                    // The knead sound plays only for the Npc02 type, only on its first two idle
                    // animations and only while it is on screen.
                    if (IsVisibleOnScreen() &&
                        NPCType == (int)NPCDialogData.NPCType.Npc02 && //baker
                        (Animator.CurrentAnimation == GetBaseIdleAnim() ||
                        Animator.CurrentAnimation == GetBaseIdleAnim() + 1)) // kneading
                    {
                        AudioManager.Singleton.PlaySound((int)SoundIDs.NPCKnead);
                    }
                    break;

                // Run
                case FSM.StateStep.Update:

                    // Returns to idle once the animation reports finished, which makes the NPC
                    // ready to talk again.
                    if (Animator.Finished)
                    {
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                    break;
            }
        }

        public void StateConversation(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                // Enter
                case FSM.StateStep.Enter:
                    
                    break;

                // Run
                case FSM.StateStep.Update:
                    
                    // Returns to idle only when the dialog box is no longer playing.
                    if (!Scene2d.Active.DialogBox.IsPlaying)
                    {
                        m_fsm.ChangeState(new FSM.State(StateIdle));
                    }
                    break;

                // Leave
                case FSM.StateStep.Exit:
                    break;
            }
        }

        
    }
}

/*
 * Drives the sliding transitions between menu screens. ChangeMenu picks, per UIGroup, a screen to
 * reveal and one to hide (MainMenuScreen unless a case overrides it), slides the hidden one out to
 * the left, records the new currentMenu, then slides the target in. ReturnToMainMenu does the
 * reverse for currentMenu and afterwards steps currentMenu back to its parent group. These two
 * share the -5.74 off-screen, -4.14 entry and -1.74 resting x positions. All three coroutines
 * check the menuTransition flag, so a call made while a transition runs does nothing. ExitGame
 * fades audio and screen before quitting.
 */
using System.Collections;
using PathologicalGames;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolbeLix{
public partial class MenuLogic : MonoBehaviour
{
        /// <summary>
        /// Names each menu screen state. currentMenu holds one, and ChangeMenu and ReturnToMainMenu
        /// switch on it to pick which Transforms slide. Variants such as StoreFromMainMenu,
        /// StoreFromPowerUps and OtherSolbeLixExit show the same screen as their plain form but
        /// differ in which screen is hidden on the way in or shown on the way back.
        /// </summary>
        public enum UIGroup
        {
            MainMenu,
            Options,
            Store,
            StoreFromMainMenu,
            StoreFromPowerUps,
            Upgrades,
            Social,
            ExitGame,
            Languages,
            SolbeLixAccountOptLoggedOut,
            SolbeLixAccountOptLoggedIn,
            SolbeLixAccountSocial,
            CreateSolbeLixAccOptions,
            CreateSolbeLixAccFirst,
            LanguagesFirst,
            FriendsRankings,
            AddFriends,
            CheckNewFriends,
            FriendsList,
            AccountCreatedOK,
            RateApp,
            ChooseRankingsScope,
            GlobalRankings,
            OwnRankings,
            OtherSolbeLix,
            OtherSolbeLixExit,
            ChooseNickname,
            NewFBFriendsList,
            RetryBuyReturn,
            PowerUpsMenu
        }
        public enum GamePauseGroup
        {
            None,
            Pause,
            LeaveGame,
            GameOver
        }
        /// <summary>
        /// Coroutine that swaps the visible screen for newMenu. It has to be run through
        /// StartCoroutine, and it does nothing at all if menuTransition is already set, so two
        /// slides never overlap.
        /// </summary>
        private IEnumerator ChangeMenu(UIGroup newMenu)
        {
            Transform trans = null;
            if(!menuTransition)
            {
                // The nickname screen opens without the click sound; every other target plays it.
                if(newMenu != UIGroup.ChooseNickname)
                    MasterAudio.PlaySoundAndForget("Click");
                // The screen slid away defaults to the main menu; cases override it when the
                // target is opened from another screen.
                Transform transhide = MainMenuScreen;
                // When true, the game title slides out with the outgoing screen and is parked
                // hidden until ReturnToMainMenu brings it back.
                bool movetitle = false;
                switch(newMenu)
                {
                    case UIGroup.PowerUpsMenu:
                        trans = powerUpsScreen;
                        break;
                    case UIGroup.Options:
                        trans = OptionsScreen;
                        movetitle = true;
                        break;
                    case UIGroup.Store:
                        trans = StoreScreen;
                        transhide = UpgradesScreen;
                        break;
                    case UIGroup.StoreFromPowerUps:
                        trans = StoreScreen;
                        transhide = powerUpsScreen;
                        break;
                    case UIGroup.StoreFromMainMenu:
                        trans = StoreScreen;
                        // The store opened from the main menu hides the ActiveMenu Transform
                        // rather than a fixed screen.
                        transhide = ActiveMenu;
                        break;
                    case UIGroup.Upgrades:
                        trans = UpgradesScreen;
                        break;
                    case UIGroup.RateApp:
                        trans = RateScreen;
                        movetitle = true;
                        break;
                    case UIGroup.Social:
                        trans = SocialScreen;
                        break;
                    case UIGroup.ExitGame:
                        trans = ExitScreen;
                        break;
                    case UIGroup.Languages:
                        trans = LanguagesScreen;
                        transhide = OptionsScreen;
                        break;
                    case UIGroup.SolbeLixAccountOptLoggedOut:
                        trans = SolbeLixLoginTrans;
                        transhide = OptionsScreen;
                        break;
                    case UIGroup.SolbeLixAccountOptLoggedIn:
                        trans = SolbeLixAccountTrans;
                        transhide = OptionsScreen;
                        break;
                    case UIGroup.SolbeLixAccountSocial:
                        trans = SolbeLixLoginTrans;
                        // Opened from the main menu, the account screen takes the title with it.
                        // Opened from LanguagesFirst, it replaces the languages screen. From
                        // anywhere else, the main menu screen is hidden.
                        if(currentMenu == UIGroup.MainMenu)
                            movetitle = true;
                        else if(currentMenu == UIGroup.LanguagesFirst)
                            transhide = LanguagesScreen;
                        break;
                    case UIGroup.CreateSolbeLixAccOptions:
                        trans = SolbeLixNewAccountTrans;
                        transhide = SolbeLixLoginTrans;
                        break;
                    case UIGroup.CreateSolbeLixAccFirst:
                        trans = SolbeLixNewAccountTrans;
                        transhide = SolbeLixLoginTrans;
                        break;
                    case UIGroup.FriendsRankings:
                        trans = FriendsRankingsScreen;
                        transhide = ChooseRankingsScreen;
                        movetitle = true;
                        break;
                    case UIGroup.AddFriends:
                        trans = AddFriendsScreen;
                        transhide = SocialScreen;
                        break;
                    case UIGroup.CheckNewFriends:
                        trans = CheckNewFriendsScreen;
                        transhide = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.FriendsList:
                        trans = FriendsListScreen;
                        transhide = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.ChooseRankingsScope:
                        trans = ChooseRankingsScreen;
                        transhide = SocialScreen;
                        break;
                    case UIGroup.GlobalRankings:
                        trans = GlobalRankingsScreen;
                        transhide = ChooseRankingsScreen;
                        movetitle = true;
                        break;
                    case UIGroup.OwnRankings:
                        trans = Your10BestScoresScreen;
                        transhide = ChooseRankingsScreen;
                        movetitle = true;
                        break;
                    case UIGroup.OtherSolbeLix:
                        trans = OtherSolbeLix;
                        movetitle = true;
                        break;
                    case UIGroup.OtherSolbeLixExit:
                        trans = OtherSolbeLix;
                        transhide = ExitScreen;
                        movetitle = true;
                        break;
                    case UIGroup.ChooseNickname:
                        trans = ChooseNicknameScreen;
                        transhide = SolbeLixLoginTrans;
                        break;
                    case UIGroup.NewFBFriendsList:
                        trans = NewFBFriendsListScreen;
                        transhide = AddFriendsScreen;
                        movetitle = true;
                        break;
                }
                // Set after the switch and before the first yield, so no other transition can
                // start once this one has chosen its screens.
                menuTransition = true;
                // Slides left at 10 units per second until past -5.74; a screen resting at -1.74
                // travels 4 units, about 0.4 s. The yield comes before each step, so the first
                // move happens on the next frame.
                while(transhide.localPosition.x > -5.74f) 
                {
                     yield return null;
                    transhide.Translate(new Vector3(-10 * Time.deltaTime, 0, 0));
                    if(movetitle)
                        GameTitleTrans.Translate(new Vector3(-10 * Time.deltaTime, 0, 0));
                }
                // Snaps to exactly -5.74 because the last frame's step usually overshoots.
                transhide.localPosition = new Vector3(-5.74f, transhide.localPosition.y, transhide.localPosition.z);
                transhide.gameObject.SetActive(false);
                if(movetitle)
                {
                    // Parks the title at -3.15 so that ReturnToMainMenu's 2.4 unit slide brings it
                    // back to its resting -0.75.
                    GameTitleTrans.localPosition = new Vector3(-3.15f,GameTitleTrans.localPosition.y,GameTitleTrans.localPosition.z);
                    GameTitleTrans.gameObject.SetActive(false);
                }
                // currentMenu changes here, halfway through the transition, so anything reading it
                // during the slide-in already sees the new group.
                currentMenu = newMenu;
                // Pending ObscuredPrefs writes are flushed while no screen is visible, and the
                // flag is cleared so they run once.
                if(prefssave)
                {
                    ObscuredPrefs.Save();
                    prefssave = false;
                }
                // Holds the new screen back while loadingMenu is true. During that wait
                // menuTransition stays set, so further navigation is ignored.
                while(loadingMenu) {
                     yield return null;
                    continue;
                }
                trans.gameObject.SetActive(true);
                // Starts the incoming screen at -4.14 and slides it right to -1.74, which is 2.4
                // units or about 0.24 s at 10 units per second.
                trans.localPosition = new Vector3(-4.14f,trans.localPosition.y,trans.localPosition.z);
                while(trans.localPosition.x < -1.74f) {
                     yield return null;
                    trans.Translate(new Vector3(10 * Time.deltaTime, 0, 0));
                }
                trans.localPosition = new Vector3(-1.74f, trans.localPosition.y, trans.localPosition.z);
                // Navigation is accepted again from here, and the new screen is then passed to
                // SetActiveMenu.
                menuTransition = false;
                SetActiveMenu(trans);
            }
        }
        /// <summary>
        /// Coroutine that slides the currentMenu screen out, brings back the screen it was opened
        /// from, then sets currentMenu to that screen's group. Like ChangeMenu, it does nothing
        /// while menuTransition is set.
        /// </summary>
        public IEnumerator ReturnToMainMenu()
        {
            Transform trans = null;
            if(!menuTransition)
            {
                MasterAudio.PlaySoundAndForget("Click");
                // Screen to bring back; this is the main menu unless a case names another parent
                // screen.
                Transform transbring = MainMenuScreen;
                bool movetitle = false;
                switch(currentMenu)
                {
                    // Already on the main menu, so there is nothing to undo and the coroutine ends
                    // after the click with no slide.
                    case UIGroup.MainMenu:
                        yield break;
                    case UIGroup.PowerUpsMenu:
                        trans = powerUpsScreen;
                        break;
                    case UIGroup.Store:
                        trans = StoreScreen;
                        transbring = UpgradesScreen;
                        break;
                    case UIGroup.StoreFromPowerUps:
                        trans = StoreScreen;
                        transbring = powerUpsScreen;
                        break;
                    case UIGroup.StoreFromMainMenu:
                        trans = StoreScreen;
                        break;
                    case UIGroup.Upgrades:
                        trans = UpgradesScreen;
                        break;
                    case UIGroup.Options:
                        trans = OptionsScreen;
                        movetitle = true;
                        // Leaving the options screen stores the current music and effect levels
                        // under these PlayerPrefs keys.
                        PlayerPrefs.SetFloat("MusicLevel", MusicLevel);
                        PlayerPrefs.SetFloat("SFXLevel", SFXLevel);
                        break;
                    case UIGroup.Social:
                        trans = SocialScreen;
                        break;
                    case UIGroup.ExitGame:
                        trans = ExitScreen;

                        break;
                    case UIGroup.Languages:
                        trans = LanguagesScreen;
                        transbring = OptionsScreen;

                        break;
                    case UIGroup.SolbeLixAccountOptLoggedOut:
                        trans = SolbeLixLoginTrans;
                        transbring = OptionsScreen;

                        break;
                    case UIGroup.SolbeLixAccountOptLoggedIn:
                        trans = SolbeLixAccountTrans;
                        transbring = OptionsScreen;

                        break;
                    case UIGroup.SolbeLixAccountSocial:
                        trans = SolbeLixLoginTrans;
                        movetitle = true;
                        break;
                    case UIGroup.LanguagesFirst:
                        trans = LanguagesScreen;
                        movetitle = true;
                        break;
                    case UIGroup.CreateSolbeLixAccOptions:
                        trans = SolbeLixNewAccountTrans;
                        transbring = SolbeLixLoginTrans;
                        break;
                    case UIGroup.CreateSolbeLixAccFirst:
                        trans = SolbeLixNewAccountTrans;
                        transbring = SolbeLixLoginTrans;
                        break;
                    case UIGroup.FriendsRankings:
                        trans = FriendsRankingsScreen;
                        transbring = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.AddFriends:
                        trans = AddFriendsScreen;
                        transbring = SocialScreen;
                        break;
                    case UIGroup.CheckNewFriends:
                        trans = CheckNewFriendsScreen;
                        transbring = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.FriendsList:
                        trans = FriendsListScreen;
                        transbring = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.AccountCreatedOK:
                        trans = SolbeLixNewAccountTrans;
                        movetitle = true;
                        break;
                    case UIGroup.RateApp:
                        trans = RateScreen;
                        movetitle = true;
                        break;
                    case UIGroup.ChooseRankingsScope:
                        trans = ChooseRankingsScreen;
                        transbring = SocialScreen;
                        break;
                    case UIGroup.GlobalRankings:
                        trans = GlobalRankingsScreen;
                        transbring = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.OwnRankings:
                        trans = Your10BestScoresScreen;
                        transbring = SocialScreen;
                        movetitle = true;
                        break;
                    case UIGroup.OtherSolbeLix:
                        trans = OtherSolbeLix;
                        movetitle = true;
                        break;
                    case UIGroup.OtherSolbeLixExit:
                        trans = OtherSolbeLix;
                        movetitle = true;
                        break;
                    case UIGroup.ChooseNickname:
                        trans = ChooseNicknameScreen;
                        // Leaving the nickname screen goes to the main menu, title included, when
                        // a user is logged in, and otherwise back to the login screen.
                        if(CBManager.instance.loggedUser != null)
                        {
                            transbring = MainMenuScreen;
                            movetitle = true;
                        }
                        else
                        {
                            transbring = SolbeLixLoginTrans;   
                        }
                        break;
                        case UIGroup.NewFBFriendsList:
                        trans = NewFBFriendsListScreen;
                        transbring = AddFriendsScreen;
                        movetitle = true;
                        break;
                    // A pending retry purchase is handed to the RetryBuyReturn coroutine, which is
                    // started without waiting and without setting menuTransition.
                    case UIGroup.RetryBuyReturn:
                        StartCoroutine(RetryBuyReturn());
                        yield break;
                }
                menuTransition = true;
                // Outgoing slide at the same 10 units per second leftwards as ChangeMenu. The
                // title is not moved here because on this path it only comes in.
                while(trans.localPosition.x > -5.74f) 
                {
                     yield return null;
                    trans.Translate(new Vector3(-10 * Time.deltaTime, 0, 0));
                }
                // Prefs are saved once the screen is out of view but before it is deactivated.
                if(prefssave)
                {
                    ObscuredPrefs.Save();
                    prefssave = false;
                }
                trans.gameObject.SetActive(false);
                trans.localPosition = new Vector3(-5.74f, trans.localPosition.y, trans.localPosition.z);
                transbring.gameObject.SetActive(true);
                // The returning screen enters at -4.14, as in ChangeMenu.
                transbring.localPosition = new Vector3(-4.14f,transbring.localPosition.y,transbring.localPosition.z);
                if(movetitle)
                {
                    // Re-enables the title that ChangeMenu parked at -3.15. It moves in step with
                    // the returning screen, so after the 2.4 unit slide it sits near -3.15 + 2.4 =
                    // -0.75.
                    GameTitleTrans.gameObject.SetActive(true);
                }
                while(transbring.localPosition.x < -1.74f) {
                     yield return null;
                    transbring.Translate(new Vector3(10 * Time.deltaTime, 0, 0));
                    if(movetitle)
                        GameTitleTrans.Translate(new Vector3(10 * Time.deltaTime, 0, 0));
                }
                transbring.localPosition = new Vector3(-1.74f, transbring.localPosition.y, transbring.localPosition.z);
                if(movetitle)
                {
                    // Snapped to -0.75 to remove the overshoot of the last frame's step.
                    GameTitleTrans.localPosition = new Vector3(-0.75f,GameTitleTrans.localPosition.y,GameTitleTrans.localPosition.z);
                }
                menuTransition = false;
                SetActiveMenu(transbring);

                // currentMenu still names the screen just left, so this maps it to the group now
                // showing. Each case ends the coroutine, which skips the main-menu default below.
                switch(currentMenu)
                {
                    case UIGroup.Languages:
                    case UIGroup.SolbeLixAccountOptLoggedOut:
                    case UIGroup.SolbeLixAccountOptLoggedIn:
                        currentMenu = UIGroup.Options;
                        yield break;
                    case UIGroup.CreateSolbeLixAccOptions: 
                        currentMenu = UIGroup.SolbeLixAccountOptLoggedOut;
                        yield break;
                    case UIGroup.CreateSolbeLixAccFirst:
                        currentMenu = UIGroup.SolbeLixAccountSocial;
                        yield break;
                    case UIGroup.ChooseNickname:
                        // Uses the same logged-in test as the first switch, so the recorded group
                        // follows the screen that was brought back.
                        if(CBManager.instance.loggedUser != null)
                        {
                            currentMenu = UIGroup.MainMenu;
                        }
                        else
                        {
                             currentMenu = UIGroup.SolbeLixAccountSocial;
                        }
                        yield break;
                    case UIGroup.StoreFromPowerUps:
                        currentMenu = UIGroup.PowerUpsMenu;
                        yield break;
                    case UIGroup.Store:
                        currentMenu = UIGroup.Upgrades;
                        yield break;
                    case UIGroup.FriendsRankings:
                    // Every social sub-screen listed here returns to the Social group.
                    case UIGroup.AddFriends: 
                    case UIGroup.CheckNewFriends: 
                    case UIGroup.FriendsList: 
                    case UIGroup.ChooseRankingsScope:
                    case UIGroup.GlobalRankings:
                    case UIGroup.OwnRankings:
                        currentMenu = UIGroup.Social;
                        yield break;
                    case UIGroup.NewFBFriendsList:
                        currentMenu = UIGroup.AddFriends;
                        yield break;
                }
                // Any group not listed above ends on the main menu, for example Options,
                // StoreFromMainMenu, both OtherSolbeLix variants and AccountCreatedOK.
                currentMenu = UIGroup.MainMenu;
            }
        }
        /// <summary>
        /// Coroutine that shuts the game down. It cancels a StartingFadeIn coroutine started by
        /// that string name, fades every playlist to silence over 0.75 s, clears the active menu,
        /// waits for FadeOut to complete and then quits. menuTransition is set and not cleared
        /// here, so no navigation runs during the exit.
        /// </summary>
        public IEnumerator ExitGame()
        {
            if(!menuTransition)
            {
                StopCoroutine("StartingFadeIn");
                MasterAudio.FadeAllPlaylistsToVolume(0, 0.75f);
                menuTransition = true;
                SetActiveMenu(null);
                yield return StartCoroutine(FadeOut());
                Application.Quit();
            }
        }
}
}

/*
 * Runs the menu side of the game. On Start it wires up local notifications, music levels, the
 * Unibill store, automatic login and several service callbacks. It schedules a notification
 * whenever a better ranking position is reported, and it sells ChainPoints through in-app
 * purchases. A purchase runs through initiateIAP, then Unibill, then an optional server receipt
 * check in CheckServerAndroid, then ApplyPurchasedItem. ApplyPurchasedItem credits the amount
 * named in purchasingIAP and writes it to ObscuredPrefs. The loadingMenu and menuTransition flags
 * are shared by these paths to block repeated input, and the purchase paths clear them as they
 * finish or fail.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System.Text;
using System;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using TMPro;
using DG.Tweening;

namespace SolbeLix
{
    public partial class MenuLogic : MonoBehaviour
    {

        #region Private Variables

        private const string googlePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        private const string appID = "com.RalroLio.EPChainReaction";
        private const string checkiOSscp = "checkiOSEPChainReaction.php";
        /// <summary>
        /// Store product ids; ApplyPurchasedItem compares purchasingIAP against these to decide how
        /// many points to credit, and onBillerInitialised looks up their prices.
        /// </summary>
        private const string ChainPoints25 = "ChainPoints.25";
        private const string ChainPoints250 = "ChainPoints.250";
        private const string ChainPoints2500 = "ChainPoints.2500";
        private const string ChainPoints25000 = "ChainPoints.25000";
        private const string APPLICATIONHOMEURL = "http://www.studio-games.example/chain-reaction/";
        private const string thisgameimgid = "EPChainReaction";
        private const string thisgamename = "EP Chain Reaction";
        /// <summary>
        /// Target delay for the ranking notification, counted from initTime; 48 hours is 172800
        /// seconds before UpdateNotification subtracts elapsed time.
        /// </summary>
        private const int hoursForNotification = 48;

        [SerializeField]
        GUITexture BlackTex;

        [SerializeField]
        GameObject GameCamera;
        [SerializeField]
        Transform GameCameraCont;
        [SerializeField]
        Transform GameCameraShake;
        [SerializeField]
        GameObject bottomHUDImg;
        [SerializeField]
        GameObject MenuCamera;
        [SerializeField]
        Camera MenuCameraCam;
        [SerializeField]
        TxtGameOver GameOverSCP;
        [SerializeField]
        Transform GameTitleTrans;
        [SerializeField]
        Transform InGameMenu;
        [SerializeField]
        Transform MenuStonesCont;
        [SerializeField]
        TextMeshPro ChainPointsTXT;
        [SerializeField]
        Transform PauseScreen;
        [SerializeField]
        Transform PauseExitScreen;
        [SerializeField]
        Transform NewLevelScreen;
        [SerializeField]
        Transform GameOverScreen;
        [SerializeField]
        Transform UpgradesScreen;
        [SerializeField]
        Transform StoreScreen;
        [SerializeField]
        Transform iOSPauseButton;
        // hardcoded variables
        [SerializeField]
        tk2dSprite hudBottom;
        [SerializeField]
        tk2dSprite hudCenter;
        [SerializeField]
        TextMeshPro hudExplosions;
        [SerializeField]
        tk2dSprite hudExplosionsIcon;
        [SerializeField]
        tk2dSprite hudIconPU1;
        [SerializeField]
        tk2dSprite hudIconPU2;
        [SerializeField]
        tk2dSprite hudIconPU3;
        [SerializeField]
        tk2dSprite hudIconPU4;
        [SerializeField]
        tk2dSprite hudLeft;
        [SerializeField]
        TextMeshPro hudLevel;
        [SerializeField]
        tk2dSprite hudRight;
        [SerializeField]
        TextMeshPro hudScore;
        [SerializeField]
        TextMeshPro rateTitle;
        [SerializeField]
        TextMeshPro rateDesc;
        [SerializeField]
        Transform MainMenuScreen;
        [SerializeField]
        Transform OtherSolbeLix;
        [SerializeField]
        Transform OtherSolbeLixContent;

        // options
        [SerializeField]
        Transform OptionsScreen;
        [SerializeField]
        tk2dUIScrollbar musicLevelScrollBar;
        [SerializeField]
        tk2dUIScrollbar sfxLevelScrollBar;
        [SerializeField]
        Transform LanguagesScreen;
        [SerializeField]
        GameObject ShareBtn;
        [SerializeField]
        Transform SocialScreen;
        [SerializeField]
        Transform GlobalRankingsScreen;
        [SerializeField]
        Transform FriendsRankingsScreen;
        [SerializeField]
        Transform Your10BestScoresScreen;
        [SerializeField]
        Transform ChooseRankingsScreen;
        [SerializeField]
        Transform AddFriendsScreen;
        [SerializeField]
        Transform CheckNewFriendsScreen;
        [SerializeField]
        GameObject newFriendsNoRequests;
        [SerializeField]
        GameObject shareBtnNoFriendRequests;
        [SerializeField]
        Transform FriendsListScreen;
        [SerializeField]
        Transform NewFBFriendsListScreen;
        [SerializeField]
        Transform ExitScreen;

        [SerializeField]
        Transform SolbeLixAccountTrans;
        [SerializeField]
        Transform SolbeLixLoginTrans;
        [SerializeField]
        GameObject SolbeLixLoginWithFBBtn;
        [SerializeField]
        GameObject SolbeLixFriendsFromFBBtn;
        [SerializeField]
        Transform SolbeLixNewAccountTrans;
        [SerializeField]
        Transform MenuError;
        [SerializeField]
        Transform MenuPrize;
        [SerializeField]
        TextMeshPro MenuPrizeTXT;
        [SerializeField]
        Transform MenuNewInThisVersion;
        [SerializeField]
        TextMeshPro newInThisVersionTXT;
        [SerializeField]
        Transform MenuPleaseWait;
        [SerializeField]
        Transform RateScreen;
        [SerializeField]
        Transform MenuSuccess;
        [SerializeField]
        Transform ChooseNicknameScreen;
        [SerializeField]
        tk2dSprite newInThisVersionOverlay;
        [SerializeField]
        TextMeshPro EPGUsername;
        [SerializeField]
        TMProLocalizeM2H txtSolbeLixLoginReturn;
        [SerializeField]
        TextMeshPro MenuErrorTXT, MenuSuccessTXT;
        [SerializeField]
        tk2dUITextInput SolbeLixUsernameLogin, SolbeLixPasswordLogin, SolbeLixUsernameNewAcc, SolbeLixPasswordNewAcc, SolbeLixEmailNewAcc, InputAddFriend, SolbeLixFBNickname;

        [SerializeField]
        Transform powerUpsScreen;
        [SerializeField]
        tk2dUIItem powerUpDoubleExplosionUIItem;
        [SerializeField]
        tk2dSlicedSprite powerUpDoubleExplosionButton;
        [SerializeField]
        tk2dSprite powerUpDoubleExplosionSprite;
        [SerializeField]
        TextMeshPro powerUpDoubleExplosionText;

        [SerializeField]
        tk2dUIItem powerUpQuickGemsUIItem;
        [SerializeField]
        tk2dSlicedSprite powerUpQuickGemsButton;
        [SerializeField]
        tk2dSprite powerUpQuickGemsSprite;

        [SerializeField]
        tk2dUIItem powerUpExplosionTimeUIItem;
        [SerializeField]
        tk2dSlicedSprite powerUpExplosionTimeButton;
        [SerializeField]
        tk2dSprite powerUpInitialExplosionTimeSprite;
        [SerializeField]
        TextMeshPro powerUpInitialExplosionTimeText;

        [SerializeField]
        tk2dUIItem powerUpLessGemsUIItem;
        [SerializeField]
        tk2dSlicedSprite powerUpLessGemsButton;
        [SerializeField]
        tk2dSprite powerUpLessGemsSprite;
        [SerializeField]
        TextMeshPro powerUpLessGemsText;

        [SerializeField]
        TextMeshPro powerUpExplanationText;
        [SerializeField]
        Transform powerUpExplanationTrans;
        [SerializeField]
        Transform powerUpArrowTrans;
        [SerializeField]
        TextMeshPro powerUpCostTXT;
        [SerializeField]
        Transform explosionTXT;

        [SerializeField]
        GameObject powerUpIngameDoubleExplosion;
        [SerializeField]
        Transform powerUpIngameDoubleExplosionTrans;
        [SerializeField]
        GameObject powerUpIngameQuickGems;
        [SerializeField]
        Transform powerUpIngameQuickGemsTrans;
        [SerializeField]
        GameObject powerUpIngameExplosionTime;
        [SerializeField]
        Transform powerUpIngameExplosionTimeTrans;
        [SerializeField]
        GameObject powerUpIngameLessGems;
        [SerializeField]
        Transform powerUpIngameLessGemsTrans;

        /// <summary>
        /// Obscured types keep the value scrambled in memory; the public bool and int properties
        /// below convert to and from them implicitly.
        /// </summary>
        ObscuredInt showingPowerUpExpl;
        ObscuredBool powerUpDoubleExplosionAvailable, powerUpQuickerGemsAvailable, powerUpExplosionTimeAvailable, powerUpLessGemsAvailable;

        ObscuredBool _powerUpSecondExpl, _powerUpQuickerGems, _powerUpExplosionTime, _powerUpLessGems;
        /// <summary>
        /// Setters are private, so only this class can switch the in-game power-up effects on or
        /// off; other classes only read them.
        /// </summary>
        public bool powerUpSecondExpl { get { return _powerUpSecondExpl; } private set { _powerUpSecondExpl = value; } }
        public bool powerUpQuickerGems { get { return _powerUpQuickerGems; } private set { _powerUpQuickerGems = value; } }
        public bool powerUpExplosionTime { get { return _powerUpExplosionTime; } private set { _powerUpExplosionTime = value; } }
        public bool powerUpLessGems { get { return _powerUpLessGems; } private set { _powerUpLessGems = value; } }

        [SerializeField]
        Material[] fontGradients;
        [SerializeField]
        Material matMenu, matMenuOutline, matMenuOutlineBotones;
        [SerializeField]
        Material matOtherGames, matOtherGamesOutline;
        [SerializeField]
        TextAsset txtOtherGamesjson;
        [SerializeField]
        tk2dSpriteCollectionData spriteColOtherGames;

        #endregion

        // Singleton instance of this class
        static MenuLogic _instance;

        // Global Score
        ObscuredInt _ChainPoints;

        public bool IAPactive { get; private set; }
        public bool IAPinitialised { get; private set; }
        public bool restoringPurchase { get; private set; }

        [NonSerialized]
        public bool prefssave = false;
        bool menuPleaseWaitActive = false;
        string purchasingIAP = string.Empty;

        // In Game Variables
        public static MenuLogic instance { get { return _instance; } }
        public bool paused { get; private set; }
        public bool gamepaused { get; private set; }
        GamePauseGroup gamepausescreen;
        public int ChainPoints { get { return _ChainPoints; } private set { _ChainPoints = value; } }
        public bool BlackScreen { get; private set; }
        float BlackScreenAlpha = 0f;

        // Configuration variables
        float MusicLevel;
        float SFXLevel;

        ObscuredInt _explosionSize;
        ObscuredInt _explosionTime;
        int shaking = 0;

        // Game variables
        public int explosionSize { get { return _explosionSize; } private set { _explosionSize = value; } }
        public int explosionTime { get { return _explosionTime; } private set { _explosionTime = value; } }
        /// <summary>
        /// Measured in DateTime ticks, because UpdateNotification subtracts it from
        /// DateTime.Now.Ticks.
        /// </summary>
        long initTime;
        CBLeaderboard Rankings;

        ObscuredInt _accountRecord;
        /// <summary>
        /// The record only ever grows: a smaller or equal value is ignored. For example, with a
        /// stored 500, setting 300 changes nothing and setting 700 stores 700 and recomputes which
        /// power-ups are unlocked.
        /// </summary>
        int accountRecord {
            get { return _accountRecord; }
            set { if (value > _accountRecord) { _accountRecord = value; UpdatePowerUpsAvailable(); } }
        }

        public bool loadingMenu { get { return _loadingMenu; } private set { _loadingMenu = value; } }
        public bool menuTransition { get { return _menuTransition; } private set { _menuTransition = value; } }

        /// <summary>
        /// autologging marks that the current login came from stored credentials rather than from
        /// the login form.
        /// </summary>
        bool autologging = false, successShowing = false;
        float successShowingTime = 0f;

        ObscuredInt playPlayerNum, playModeNum;
        ObscuredInt previousRecordNotSent;
        ObscuredInt previousRecordLevelNotSent;

        bool userRequestRestore = false;
        bool automaticRequestRestore = false;

        Hashtable othergameshash;
        int otherSolbeLixCount;

        // Double-Enqueued Multitouch action prevention
        bool _loadingMenu = false, showingError = false, errorTransition = false,
        showingPrize = false, showingNewInThisVersion = false, showRegisterNickname = false;

        int rankingsPage = 0;
        CBUser[] friendsList, FBfriendsList;
        int friendsListPage = 0, removingFriend = 0, addingFBFriend = 0, FBfriendsListPage = 0;

        CBUser[] friendshipRequestList;
        int checkFriendsPage = 0;

        UIGroup currentMenu;
        Transform ActiveMenu;
        tk2dUIItem ActiveUIITem;

        bool _menuTransition = false;
        List<string> successPending = new List<string>();
        string loginUsername = string.Empty, loginPassword = string.Empty;

        /// <summary>
        /// Fixed array of 21 slots; it is not filled in Start.
        /// </summary>
        MenuStone[] menuStones = new MenuStone[21];


        #region MonoBehaviour functions

        /// <summary>
        /// Event handlers are attached before each service is started (Unibiller.Initialise, Login,
        /// LoginFB), so a quick response is not raised before anyone listens.
        /// </summary>
        void Start()
        {
            #region Notifications

            NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Sound);

            #endregion

            MasterAudio.TriggerPlaylistClip("The Thrills of Space");

            // The sliders and MasterAudio volumes are both taken from MusicLevel and SFXLevel, so
            // the UI shows the levels actually in use.
            musicLevelScrollBar.Value = MusicLevel;
            sfxLevelScrollBar.Value = SFXLevel;

            GameOverSCP.enabled = false;

            UpdateUpgrades();
            UpgradesScreen.gameObject.SetActive(false);

            Unibiller.onBillerReady += onBillerInitialised;
            Unibiller.onPurchaseRefunded += onPurchaseRefunded;
            Unibiller.Initialise();

            MasterAudio.PlaylistMasterVolume = MusicLevel;
            MasterAudio.MasterVolumeLevel = SFXLevel;

            GameOverSCP.enabled = false;

            // Stored credentials take priority: with both keys present the game logs in
            // automatically; otherwise it only asks for the ranking position of the local record,
            // and only when that record is above zero.
            if (ObscuredPrefs.HasKey("EPUsername") && ObscuredPrefs.HasKey("EPPass"))
            {
                autologging = true;
                CBManager.instance.OnLogin += OnAutoLogin;
                CBManager.instance.Login(ObscuredPrefs.GetString("EPUsername"), ObscuredPrefs.GetString("EPPass"));
            }
            else
            {
                if (accountRecord > 0)
                {
                    CBManager.instance.OnLeaderboardCheckScorePos += OnCheckScorePos;
                    CBManager.instance.CheckScorePos(Rankings.id, accountRecord.ToString());
                }
            }

            // The loadingMenu test keeps this login from starting while another menu load is in
            // progress; setting it blocks further menu actions until the login callback clears it.
            if (FB.IsLoggedIn && !loadingMenu)
            {
                loadingMenu = true;
                PleaseWait(1.5f);
                showRegisterNickname = false;

                CBManager.instance.OnLoginFB += OnLoginFB;
                CBManager.instance.LoginFB(FB.AccessToken);
            }

            UniRate.Instance.ShouldUniRatePromptForRating += ShouldUniRatePromptForRating;
            UniRate.Instance.OnPromptedForRating += OnPromptedForRating;

            CBManager.instance.OnLeaderboardDailyPrize += OnDailyPrize;
            CBManager.instance.OnInventoryUpdated += OnInventoryUpdated;

            StartCoroutine(loadOtherGamesBundle());
        }

        /// <summary>
        /// Only one local notification is pending at a time, because every previously scheduled
        /// local notification is cancelled before the new one is added.
        /// </summary>
        private void SetLocalNotification(string message, long _fireAfterSec, eNotificationRepeatInterval _repeatInterval)
        {
            // Clear any previous scheduled notification
            NPBinding.NotificationService.CancelAllLocalNotification();

            CrossPlatformNotification _notification = CreateNotification(message, _fireAfterSec, _repeatInterval);

            // schedule notification
            NPBinding.NotificationService.ScheduleLocalNotification(_notification);
        }

        /// <summary>
        /// Starts at int.MaxValue so the first valid position reported is always accepted.
        /// </summary>
        int bestPosition = int.MaxValue;
        /// <summary>
        /// A notification is rescheduled only when the position is nonzero and no worse than the
        /// best seen so far. For example, after position 12, a report of 15 is ignored and a report
        /// of 8 replaces it.
        /// </summary>
        void UpdateNotification(int position, string score)
        {
            if (position == 0 || position > bestPosition) return;
            bestPosition = position;

            int intScore;
            // Numeric scores are formatted with thousands separators ("12345" becomes "12,345"
            // under a culture that uses commas), and a score of zero cancels the update.
            // Non-numeric text is used as it is.
            if (int.TryParse(score, out intScore))
            {
                if (intScore == 0) return;
                score = intScore.ToString("N0");
            }

            // The delay shrinks by the time elapsed since initTime but never drops below one hour.
            // For example, ten hours after initTime it is 172800 − 36000 = 136800 seconds; after
            // 48 hours or more it stays at 3600.
            int seconds = Mathf.Max(3600, Mathf.FloorToInt(hoursForNotification*3600 - (int)new TimeSpan(DateTime.Now.Ticks - initTime).TotalSeconds));

            SetLocalNotification(string.Format(Language.Get("TXTNOTIFICATIONSTICK"), position.ToString(), score), seconds, eNotificationRepeatInterval.NONE);
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Builds one notification that fires _fireAfterSec seconds from now with the given repeat
        /// interval, carrying the same message on both platforms plus an empty user-info
        /// dictionary.
        /// </summary>
        CrossPlatformNotification CreateNotification(string message, long _fireAfterSec, eNotificationRepeatInterval _repeatInterval)
        {

            // Generic notification elements
            IDictionary _userInfo = new Dictionary<string, string>();

            // iOS specific settings
            CrossPlatformNotification.iOSSpecificProperties _iOSProperties = new CrossPlatformNotification.iOSSpecificProperties();
            _iOSProperties.HasAction = true;
            _iOSProperties.AlertAction = thisgamename;

            // Android specific settings
            CrossPlatformNotification.AndroidSpecificProperties _androidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
            _androidProperties.ContentTitle = thisgamename;
            _androidProperties.TickerText = message;
            _androidProperties.LargeIcon = "chainreactionnot.png";

            // populate final instance
            CrossPlatformNotification _notification = new CrossPlatformNotification();

            _notification.SoundName = "chainreactionsound.wav";

            _notification.AlertBody = message;
            // Uses local time, matching DateTime.Now in UpdateNotification.
            _notification.FireDate = DateTime.Now.AddSeconds(_fireAfterSec);
            _notification.RepeatInterval = _repeatInterval;
            _notification.UserInfo = _userInfo;
            _notification.iOSProperties = _iOSProperties;
            _notification.AndroidProperties = _androidProperties;

            return _notification;
        }

        #endregion

        #region In-App Purchases

        /// <summary>
        /// IAPinitialised is set for every result, including a critical error, so callers can tell
        /// that a result has arrived even when the store is unusable (IAPactive false).
        /// </summary>
        void onBillerInitialised(UnibillState result)
        {

            this.IAPinitialised = true;
            if (result == UnibillState.CRITICAL_ERROR)
            {
                this.IAPactive = false;
                return;
            }
            else
            {
                this.IAPactive = true;

                // The store screen is switched on while its price labels are filled and switched
                // off again afterwards unless it is the menu currently shown.
                StoreScreen.gameObject.SetActive(true);
                // Prices are written only when exactly four consumable items are reported. A null
                // localized price leaves that label empty.
                if (Unibiller.AllConsumablePurchasableItems.Length == 4)
                {
                    string localizedPriceString = Unibiller.GetPurchasableItemById(ChainPoints25).localizedPriceString;
                    if (localizedPriceString != null)
                    {
                        StoreScreen.Find("25CPPrice").GetComponent<TextMeshPro>().text = localizedPriceString;
                    }
                    else
                    {
                        StoreScreen.Find("25CPPrice").GetComponent<TextMeshPro>().text = string.Empty;
                    }
                    localizedPriceString = Unibiller.GetPurchasableItemById(ChainPoints250).localizedPriceString;
                    if (localizedPriceString != null)
                    {
                        StoreScreen.Find("250CPPrice").GetComponent<TextMeshPro>().text = localizedPriceString;
                    }
                    else
                    {
                        StoreScreen.Find("250CPPrice").GetComponent<TextMeshPro>().text = string.Empty;
                    }
                    localizedPriceString = Unibiller.GetPurchasableItemById(ChainPoints2500).localizedPriceString;
                    if (localizedPriceString != null)
                    {
                        StoreScreen.Find("2500CPPrice").GetComponent<TextMeshPro>().text = localizedPriceString;
                    }
                    else
                    {
                        StoreScreen.Find("2500CPPrice").GetComponent<TextMeshPro>().text = string.Empty;
                    }
                    localizedPriceString = Unibiller.GetPurchasableItemById(ChainPoints25000).localizedPriceString;
                    if (localizedPriceString != null)
                    {
                        StoreScreen.Find("25000CPPrice").GetComponent<TextMeshPro>().text = localizedPriceString;
                    }
                    else
                    {
                        StoreScreen.Find("25000CPPrice").GetComponent<TextMeshPro>().text = string.Empty;
                    }
                }

                if (ActiveMenu != StoreScreen)
                {
                    StoreScreen.gameObject.SetActive(false);
                }
            }

        }

        /// <summary>
        /// The product id is stored so ApplyPurchasedItem can tell which pack to credit. The
        /// restore handler is detached so a completed purchase reaches only the purchase handler.
        /// </summary>
        public void initiateIAP(string iapname)
        {
            purchasingIAP = iapname;
            Unibiller.onPurchaseFailed += onPurchaseFailed;
            Unibiller.onPurchaseCompleteEvent -= onRestoreCompleted;
            Unibiller.onPurchaseCompleteEvent += onPurchaseCompleted;
            Unibiller.initiatePurchase(iapname);
        }

        /// <summary>
        /// restoringPurchase is reset and pending transactions cleared before the restore begins;
        /// completions during the restore go to onRestoreCompleted.
        /// </summary>
        public void RestoreTransactions()
        {
            restoringPurchase = false;
            Unibiller.clearTransactions();

            Unibiller.onPurchaseCompleteEvent += onRestoreCompleted;
            Unibiller.onTransactionsRestored += onTransactionsRestored;
            Unibiller.restoreTransactions();
        }

        /// <summary>
        /// Runs the server receipt check as a coroutine; purchaseCompletionAction runs only if the
        /// server accepts the receipt.
        /// </summary>
        public void CheckAndroid(Unibill.PurchaseEvent receipt, Action purchaseCompletionAction)
        {
            StartCoroutine(CheckServerAndroid(receipt, purchaseCompletionAction));
        }

        /// <summary>
        /// The receipt must be JSON holding a "json" payload and a non-empty "signature"; otherwise
        /// the transactions are cleared and both menu flags reset, and no points are granted.
        /// </summary>
        private IEnumerator CheckServerAndroid(Unibill.PurchaseEvent receipt, Action purchaseCompletionAction, float delay = 0f)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);

            Hashtable _receipt = MiniJsonExtensions.hashtableFromJson(receipt.Receipt);

            if (!_receipt.ContainsKey("json") || !_receipt.ContainsKey("signature") || _receipt["signature"].ToString() == string.Empty)
            {
                Unibiller.clearTransactions();
                menuTransition = false;
                loadingMenu = false;
                yield break; // WRONG JSON OBJECT
            }

            WWWForm form = new WWWForm();
            form.AddField("appID", appID);
            form.AddField("receipt", _receipt["json"].ToString());
            form.AddField("signature", _receipt["signature"].ToString());

            WWW w = new WWW("https://games.studio-games.example/checkAndroid.php", form);

            yield return w;
            // A network error restarts the check after a 2 second wait with the same receipt, so
            // the check repeats until the server answers.
            if (w.error != null)
            {
                StartCoroutine(CheckServerAndroid(receipt, purchaseCompletionAction, 2f));
            }
            else
            {
                // A reply of exactly "KO" counts as a rejected receipt; any other reply counts as
                // valid and runs the completion action.
                if (w.text.Equals("KO"))
                {
                    Unibiller.clearTransactions();
                    menuTransition = false;
                    loadingMenu = false;
                }
                else
                {
                    loadingMenu = false;
                    if (purchaseCompletionAction != null)
                    {
                        purchaseCompletionAction();
                    }
                }
            }
        }

        /// <summary>
        /// When an earlier purchase is still pending, a restore is started in its place so the
        /// pending one can complete; any other failure shows the purchase error. In both cases the
        /// purchase handlers are detached.
        /// </summary>
        void onPurchaseFailed(Unibill.PurchaseFailedEvent e)
        {
            if (e.Reason == Unibill.PurchaseFailureReason.PreviousPurchasePending)
            {
                // automaticRequestRestore marks this restore as started by the game rather than by
                // the player's restore request.
                automaticRequestRestore = true;
                loadingMenu = true;
                PleaseWait(0.3f);
                Unibiller.onPurchaseFailed -= onPurchaseFailed;
                Unibiller.onPurchaseCompleteEvent -= onPurchaseCompleted;
                RestoreTransactions();
            }
            else
            {
                menuTransition = false;
                StartCoroutine("ShowError", "TXTERRORINPURCHASE");
                Unibiller.onPurchaseFailed -= onPurchaseFailed;
                Unibiller.onPurchaseCompleteEvent -= onPurchaseCompleted;
            }
        }

        /// <summary>
        /// Credits the pack named in purchasingIAP, saves the new total right away, shows the
        /// success message and returns to the main menu. For example, with 100 points, buying the
        /// 250 pack gives 350. An id that matches no pack changes nothing apart from clearing
        /// menuTransition.
        /// </summary>
        void ApplyPurchasedItem()
        {
            menuTransition = false;
            if (purchasingIAP == ChainPoints25)
            {
                ChainPoints += 25;
                UpdateChainPointsTXT();
                // The balance is saved before any screen change so a purchase survives the app
                // closing right afterwards.
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
                ShowSuccess("TXTPURCHASESUCCESS");
                StartCoroutine(ReturnToMainMenu());
                return;
            }
            if (purchasingIAP == ChainPoints250)
            {
                ChainPoints += 250;
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
                ShowSuccess("TXTPURCHASESUCCESS");
                StartCoroutine(ReturnToMainMenu());
                return;
            }
            if (purchasingIAP == ChainPoints2500)
            {
                ChainPoints += 2500;
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
                ShowSuccess("TXTPURCHASESUCCESS");
                StartCoroutine(ReturnToMainMenu());
                return;
            }
            if (purchasingIAP == ChainPoints25000)
            {
                ChainPoints += 25000;
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
                ShowSuccess("TXTPURCHASESUCCESS");
                StartCoroutine(ReturnToMainMenu());
                return;
            }
        }

        #endregion



    }
}

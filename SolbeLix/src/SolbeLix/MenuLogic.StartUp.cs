/*
 * Runs the menu controller's startup and its store callbacks. Awake sets fresh keys for the
 * obscured value types, loads saved settings and chain points, fits both cameras and the HUD to
 * the screen ratio, picks the first menu and starts a fade-in that hands input to that menu.
 * Unibiller purchase, refund and restore events go through CheckAndroid into ApplyPurchasedItem,
 * or into RemovePurchasedItem for refunds. The flags loadingMenu, menuTransition,
 * restoringPurchase, userRequestRestore and automaticRequestRestore are shared between these
 * callbacks and the coroutine that waits on them. Other methods fetch a downloadable panel of
 * other games, store best scores and move gamepad focus sideways between UI items.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using System.Collections;
using TMPro;

namespace SolbeLix
{
    public partial class MenuLogic : MonoBehaviour
    {
        /// <summary>
        /// Takes back a refunded chain-point pack. Only the four pack ids change the balance, and
        /// the result is clamped at zero, so a balance of 100 with a refunded 250 pack becomes 0,
        /// not -150.
        /// </summary>
        private void RemovePurchasedItem(string itemId)
        {
            // The balance is reloaded from prefs before deducting, with the field's current value
            // as the default if the key is absent, so even an unmatched id overwrites the field
            // with the stored value.
            ChainPoints = ObscuredPrefs.GetInt("ChainPoints", ChainPoints);
            if (itemId == ChainPoints25)
            {
                ChainPoints = Mathf.Max(0, ChainPoints - 25);
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
            }
            else if (itemId == ChainPoints250)
            {
                ChainPoints = Mathf.Max(0, ChainPoints - 250);
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
            }
            else if (itemId == ChainPoints2500)
            {
                ChainPoints = Mathf.Max(0, ChainPoints - 2500);
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
            }
            else if (itemId == ChainPoints25000)
            {
                ChainPoints = Mathf.Max(0, ChainPoints - 25000);
                UpdateChainPointsTXT();
                ObscuredPrefs.SetInt("ChainPoints", ChainPoints);
                ObscuredPrefs.Save();
            }
        }

        /// <summary>
        /// The wait overlay and loadingMenu stay up while CheckAndroid handles the receipt with
        /// ApplyPurchasedItem as its continuation. purchasingIAP keeps the id for a later retry by
        /// onTransactionsRestoredDelayed. Both the completion and failure handlers are removed, so
        /// neither receives further events until they are subscribed again.
        /// </summary>
        private void onPurchaseCompleted(Unibill.PurchaseEvent receipt)
        {
            loadingMenu = true;
            PleaseWait(0.6f);
            purchasingIAP = receipt.PurchasedItem.Id;
            CheckAndroid(receipt, ApplyPurchasedItem);
            Unibiller.onPurchaseFailed -= onPurchaseFailed;
            Unibiller.onPurchaseCompleteEvent -= onPurchaseCompleted;
        }

        /// <summary>
        /// Refunds of anything other than the chain-point packs fall through RemovePurchasedItem
        /// without changing the balance.
        /// </summary>
        private void onPurchaseRefunded(PurchasableItem item)
        {
            RemovePurchasedItem(item.Id);
        }

        /// <summary>
        /// Only non-consumable items are reapplied. Setting restoringPurchase makes
        /// onTransactionsRestoredDelayed wait until loadingMenu is cleared by the purchase path.
        /// The handler removes itself after the first receipt it sees, consumable or not.
        /// </summary>
        private void onRestoreCompleted(Unibill.PurchaseEvent receipt)
        {
            if (receipt.PurchasedItem.PurchaseType != PurchaseType.Consumable)
            {
                restoringPurchase = true;
                purchasingIAP = receipt.PurchasedItem.Id;
                CheckAndroid(receipt, ApplyPurchasedItem);
            }
            Unibiller.onPurchaseCompleteEvent -= onRestoreCompleted;
        }

        /// <summary>
        /// The handler removes itself before acting. On failure it unlocks the menu, shows the
        /// error and clears both restore flags here. On success the result handling is left to the
        /// coroutine.
        /// </summary>
        private void onTransactionsRestored(bool success)
        {
            Unibiller.onTransactionsRestored -= onTransactionsRestored;
            if (success)
            {
                StartCoroutine(onTransactionsRestoredDelayed());
                return;
            }
            loadingMenu = false;
            menuTransition = false;
            MasterAudio.PlaySoundAndForget("Click");
            StartCoroutine("ShowError", "TXTERRORINACTION");
            userRequestRestore = false;
            automaticRequestRestore = false;
        }

        /// <summary>
        /// After one frame, loadingMenu is cleared at once if no restored item set
        /// restoringPurchase. Otherwise the coroutine waits until the purchase path clears it. A
        /// user-started restore then shows the TXTYOUDIDNTPURCHASE message whatever was restored.
        /// An automatic one retries the purchase of purchasingIAP. Both flags are cleared at the
        /// end in every case.
        /// </summary>
        private IEnumerator onTransactionsRestoredDelayed()
        {
            yield return null;
            if (!restoringPurchase)
            {
                loadingMenu = false;
            }
            while (loadingMenu)
            {
                yield return null;
            }
            if (userRequestRestore)
            {
                menuTransition = false;
                MasterAudio.PlaySoundAndForget("Click");
                StartCoroutine("ShowError", "TXTYOUDIDNTPURCHASE");
            }
            else if (automaticRequestRestore)
            {
                menuTransition = false;
                initiateIAP(purchasingIAP);
            }
            userRequestRestore = false;
            automaticRequestRestore = false;
        }

        /// <summary>
        /// The count is zero-padded to six digits, so 42 shows as 000042, and counts above 999999
        /// simply show more digits.
        /// </summary>
        private void UpdateChainPointsTXT()
        {
            ChainPointsTXT.text = ChainPoints.ToString("000000");
            // The mesh is rebuilt now so its bounds match the new text before they are used for
            // placement.
            ChainPointsTXT.ForceMeshUpdate();
            // x is set to 0.09 minus half the mesh width, so wider text is moved further left.
            ChainPointsTXT.transform.localPosition = new Vector3(0.09f - ChainPointsTXT.mesh.bounds.extents.x, ChainPointsTXT.transform.localPosition.y, ChainPointsTXT.transform.localPosition.z);
        }

        /// <summary>
        /// Reads a JSON info file, then loads the versioned bundle through Unity's cache. A higher
        /// version number causes a new download, while an unchanged one reuses the cached copy. If
        /// the info has no version key, nothing else happens. A failed bundle download is logged
        /// and ends the coroutine.
        /// </summary>
        private IEnumerator loadOtherGamesBundle()
        {
            string url = "https://games.example/NewBundles/OtherGamesInfo.txt";
            string asseturl = "https://games.example/NewBundles/Android/othergames";
            WWW www = new WWW(url);
            yield return www;
            Hashtable otherGamesInfo = MiniJsonExtensions.hashtableFromJson(www.text);
            www.Dispose();
            if (otherGamesInfo != null && otherGamesInfo.ContainsKey("version"))
            {
                int version;
                if (!int.TryParse(otherGamesInfo["version"].ToString(), out version))
                {
                    Debug.Log("Error parsing file version");
                    yield break;
                }
                // LoadFromCacheOrDownload may only be called once the cache reports ready.
                while (!Caching.ready)
                {
                    yield return null;
                }
                WWW assetwww = WWW.LoadFromCacheOrDownload(asseturl, version);
                yield return assetwww;
                if (assetwww.error != null)
                {
                    Debug.Log("WWW download had an error:" + assetwww.error);
                    assetwww.Dispose();
                    yield break;
                }
                AssetBundle bundle = assetwww.assetBundle;
                // The bundle must contain a GameObject named OtherSolbeLix carrying a
                // tk2dSpriteCollectionData, whose first texture feeds both materials below.
                AssetBundleRequest request = bundle.LoadAssetAsync("OtherSolbeLix", typeof(GameObject));
                yield return request;
                spriteColOtherGames = (request.asset as GameObject).GetComponent<tk2dSpriteCollectionData>();
                othergameshash = (Hashtable)otherGamesInfo["games"];
                // Unload(false) frees the bundle but keeps the loaded assets, so
                // spriteColOtherGames and its textures stay usable.
                bundle.Unload(false);
                assetwww.Dispose();
                // The textures are swapped only when no transition is running and neither
                // other-games menu is showing, so a panel on screen never changes texture while it
                // is in view.
                while (menuTransition || (currentMenu == UIGroup.OtherSolbeLix || currentMenu == UIGroup.OtherSolbeLixExit))
                {
                    yield return null;
                }
                matOtherGames.mainTexture = spriteColOtherGames.textures[0];
                matOtherGamesOutline.mainTexture = spriteColOtherGames.textures[0];
            }
        }

        /// <summary>
        /// Presses during a transition are ignored. With IAP active, the menu is locked and the
        /// restore is marked as user-started, so onTransactionsRestoredDelayed knows to show its
        /// message when done. Without IAP, only an error is shown.
        /// </summary>
        public void RequestRestoreTransactions()
        {
            if (menuTransition)
            {
                return;
            }
            if (IAPactive)
            {
                menuTransition = true;
                userRequestRestore = true;
                loadingMenu = true;
                PleaseWait(0.3f);
                MasterAudio.PlaySoundAndForget("Click");
                RestoreTransactions();
                return;
            }
            MasterAudio.PlaySoundAndForget("Click");
            StartCoroutine("ShowError", "TXTERRORINACTION");
        }

        /// <summary>
        /// A rating prompt is allowed only while the menus are up (paused) and no transition is
        /// running.
        /// </summary>
        private bool ShouldUniRatePromptForRating()
        {
            if (!paused || menuTransition)
            {
                return false;
            }
            return true;
        }

        private void Awake()
        {
            // initTime holds the launch time in ticks, which are units of 100 ns.
            _instance = this;
            initTime = System.DateTime.Now.Ticks;
            IAPactive = false;
            IAPinitialised = false;
            restoringPurchase = false;
            // Unity's Random is seeded from the tick count, so each launch draws new crypto keys.
            // The bool key is a byte from 0 to 255 because the int upper bound of Random.Range is
            // exclusive.
            Random.seed = System.Environment.TickCount;
            ObscuredInt.SetNewCryptoKey(Random.Range(int.MinValue, int.MaxValue));
            ObscuredFloat.SetNewCryptoKey(Random.Range(int.MinValue, int.MaxValue));
            ObscuredBool.SetNewCryptoKey((byte)Random.Range(0, 256));
            ObscuredPrefs.InitPrefs();
            ObscuredPrefs.onAlterationDetected = OnAlterationDetected;
            ResetEnabledPowerUps();
            UImats.matUIItem = matMenu;
            UImats.matUIItemOutline = matMenuOutline;
            UImats.matUIButton = matMenuOutlineBotones;
            UImats.matUIOtherGames = matOtherGames;
            UImats.matUIOtherGamesOutline = matOtherGamesOutline;
            // menuTransition stays true until StartingFadeIn ends, which blocks menu input during
            // the opening fade.
            menuTransition = true;
            paused = true;
            gamepaused = false;
            gamepausescreen = GamePauseGroup.Pause;
            // accountRecord starts from the same key SetRecord compares against.
            accountRecord = ObscuredPrefs.GetInt("bestRecordNotSent11", 0);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Rankings = new CBLeaderboard(5L, "Chain Reaction Highscores", "Chain Reaction Highscores Leaderboard");
            // Stored volumes are clamped into 0..1, so a saved 1.4 plays at 1.
            MusicLevel = Mathf.Clamp01(PlayerPrefs.GetFloat("MusicLevel", 1f));
            SFXLevel = Mathf.Clamp01(PlayerPrefs.GetFloat("SFXLevel", 1f));
            // The current language's button text is given the fourth gradient material, marking it
            // as selected.
            GameObject.Find("StartMenu/MenuLanguages/Content/" + Language.CurrentLanguage() + "/ButtonGraphic/Text" + Language.CurrentLanguage()).GetComponent<TextMeshPro>().fontSharedMaterial = fontGradients[3];
            SolbeLixFriendsFromFBBtn.SetActive(false);
            // screenFactor here is height over width. From 0.56 upward, size times aspect equals
            // 1.777444, so the menu's half-width stays fixed. For example, 1024x768 gives 0.75 and
            // a size of about 1.333. Narrower ratios such as 1080/2340 keep the camera's existing
            // size.
            float screenFactor = (float)Screen.height / Screen.width;
            if (screenFactor >= 0.56f)
            {
                MenuCameraCam.orthographicSize = 1.777444f * screenFactor;
            }
            // A menu panel is whole while its centre is in the menu camera's view and fades out
            // over the next half width, gone once it is wholly out of view.
            OutOfScreenFadeOut.startDiff = MenuCameraCam.orthographicSize * MenuCameraCam.aspect;
            OutOfScreenFadeOut.endDiff = 2f * OutOfScreenFadeOut.startDiff;
            // PointsInfo sits one unit below the menu camera's top edge.
            GameTitleTrans.Find("PointsInfo").localPosition = new Vector3(0f, MenuCameraCam.orthographicSize - 1f, 0f);
            // The game camera keeps a half-width of 133.33 units. InGameMenu scale is 1.0 at 4:3
            // (0.75) and 0.75 at 16:9 (0.5625).
            GameCamera.GetComponent<Camera>().orthographicSize = 133.33333f * screenFactor;
            float scaleFactor = 1.3333334f * screenFactor;
            InGameMenu.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            // screenFactor is reused as width over height. For example, 1920x1080 (1.78) takes the
            // first branch, 1024x600 (1.71) the second, 800x480 (1.67) the third, 1280x800 (1.6)
            // the fourth, 3:2 the fifth, and 4:3 the last. The bottom HUD image is hidden from
            // 1.66 upward.
            screenFactor = (float)Screen.width / Screen.height;
            if (screenFactor >= 1.76f)
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 149f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-179f, 82.4f, 0f);
                bottomHUDImg.SetActive(false);
            }
            else if (screenFactor >= 1.7f)
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 153f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-171.8f, 86.8f, 0f);
                bottomHUDImg.SetActive(false);
            }
            else if (screenFactor >= 1.66f)
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 154f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-168f, 87.6f, 0f);
                bottomHUDImg.SetActive(false);
            }
            else if (screenFactor >= 1.59f)
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 150f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-161.3f, 82.2f, 0f);
            }
            else if (screenFactor >= 1.4f)
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 146f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-151.3f, 77f, 0f);
            }
            else
            {
                GameCameraCont.position = new Vector3(GameCameraCont.position.x, 135f, GameCameraCont.position.z);
                iOSPauseButton.Find("PauseButton").localPosition = new Vector3(-135f, 65.4f, 0f);
            }
            // The game camera stays off while the menus are shown.
            GameCamera.SetActive(false);
            ObscuredPrefs.SetBool("HadVersion_" + Application.version, true);
            ChainPoints = ObscuredPrefs.GetInt("ChainPoints", 0);
            UpdateChainPointsTXT();
            // Both power-up levels must be 1 to 5. A stored 0 or 6 resets to 1.
            explosionSize = ObscuredPrefs.GetInt("explosionSize", 1);
            if (explosionSize <= 0 || explosionSize >= 6)
            {
                explosionSize = 1;
            }
            explosionTime = ObscuredPrefs.GetInt("explosionTime", 1);
            if (explosionTime <= 0 || explosionTime >= 6)
            {
                explosionTime = 1;
            }
            UpdatePowerUpsAvailable();
            // On first start the language list opens first. It is scrolled so the current language
            // is in view, using the same offset-to-percent formula as PressX. The main menu and
            // title are parked to the left and hidden. GameFirstStart is not cleared here.
            if (ObscuredPrefs.GetBool("GameFirstStart", true))
            {
                currentMenu = UIGroup.LanguagesFirst;
                Transform parent = LanguagesScreen.Find("Content/");
                Transform lan = parent.Find(Language.CurrentLanguage().ToString());
                float offset = -lan.localPosition.y - 0.0477746f;
                LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(offset / 7.5078874f);
                MainMenuScreen.localPosition = new Vector3(-5.74f, MainMenuScreen.localPosition.y, MainMenuScreen.localPosition.z);
                MainMenuScreen.gameObject.SetActive(false);
                GameTitleTrans.localPosition = new Vector3(-3.15f, GameTitleTrans.localPosition.y, GameTitleTrans.localPosition.z);
                GameTitleTrans.gameObject.SetActive(false);
                LanguagesScreen.localPosition = new Vector3(-1.74f, LanguagesScreen.localPosition.y, LanguagesScreen.localPosition.z);
            }
            else
            {
                LanguagesScreen.gameObject.SetActive(false);
                // The new-in-this-version screen appears once per version, because the next step
                // records the version whatever branch ran. A first start also records it, so that
                // screen is skipped then.
                if (!ObscuredPrefs.GetString("LastVersionPlayed").Equals(Application.version))
                {
                    ShowNewInThisVersion();
                    prefssave = true;
                }
            }
            ObscuredPrefs.SetString("LastVersionPlayed", Application.version);
            OptionsScreen.gameObject.SetActive(false);
            // Slots are filled in child order, so menuStones needs at least as many entries as
            // MenuStonesCont has children, or indexing throws.
            int x = 0;
            foreach (Transform stone in MenuStonesCont)
            {
                menuStones[x] = new MenuStone(stone);
                x++;
            }
            // The overlay starts at 0.6 alpha, the same value FadeIn starts from, so there is no
            // visible jump.
            BlackTex.color = new Color(BlackTex.color.r, BlackTex.color.g, BlackTex.color.b, 0.6f);
            StartCoroutine("StartingFadeIn");
        }

        /// <summary>
        /// Each stone drifts at its direction in units per second and bounces inside x
        /// 498.24..501.76 and y -1.3..1.3. An overshoot is snapped to the edge and that velocity
        /// component is flipped: x 501.8 with direction.x 0.5 becomes x 501.76 with direction.x
        /// -0.5. Rotation is a fixed amount per call. Null slots are skipped.
        /// </summary>
        private void moveMenuStones()
        {
            float deltaTime = Time.deltaTime;
            for (int x = 0; x < menuStones.Length; x++)
            {
                MenuStone stone = menuStones[x];
                if (stone != null)
                {
                    stone.trans.Translate(stone.direction.x * deltaTime, stone.direction.y * deltaTime, 0f, Space.World);
                    if (stone.trans.position.x < 498.24f)
                    {
                        stone.trans.Translate(498.24f - stone.trans.position.x, 0f, 0f, Space.World);
                        stone.direction = new Vector2(-stone.direction.x, stone.direction.y);
                    }
                    else if (stone.trans.position.x > 501.76f)
                    {
                        stone.trans.Translate(501.76f - stone.trans.position.x, 0f, 0f, Space.World);
                        stone.direction = new Vector2(-stone.direction.x, stone.direction.y);
                    }
                    if (stone.trans.position.y < -1.3f)
                    {
                        stone.trans.Translate(0f, -1.3f - stone.trans.position.y, 0f, Space.World);
                        stone.direction = new Vector2(stone.direction.x, -stone.direction.y);
                    }
                    else if (stone.trans.position.y > 1.3f)
                    {
                        stone.trans.Translate(0f, 1.3f - stone.trans.position.y, 0f, Space.World);
                        stone.direction = new Vector2(stone.direction.x, -stone.direction.y);
                    }
                    stone.trans.Rotate(stone.rotation);
                }
            }
        }

        /// <summary>
        /// Input is unlocked only after the fade finishes, then focus goes to the language list on
        /// first start or to the main menu otherwise.
        /// </summary>
        private IEnumerator StartingFadeIn()
        {
            yield return StartCoroutine(FadeIn());
            menuTransition = false;
            if (currentMenu == UIGroup.LanguagesFirst)
            {
                SetActiveMenu(LanguagesScreen);
            }
            else
            {
                SetActiveMenu(MainMenuScreen);
            }
        }

        /// <summary>
        /// Alpha falls from 0.6 at 0.8 per second, about 0.75 s. The last step may go slightly
        /// below zero before the texture is hidden.
        /// </summary>
        public IEnumerator FadeIn()
        {
            BlackScreen = true;
            BlackTex.enabled = true;
            BlackScreenAlpha = 0.6f;
            while (BlackScreenAlpha > 0f)
            {
                yield return null;
                BlackScreenAlpha -= Time.deltaTime * 0.8f;
                BlackTex.color = new Color(BlackTex.color.r, BlackTex.color.g, BlackTex.color.b, BlackScreenAlpha);
            }
            BlackTex.enabled = false;
            BlackScreen = false;
        }

        /// <summary>
        /// Alpha rises to 0.6 over about 0.75 s. The texture is left enabled, so the screen stays
        /// dimmed while BlackScreen is cleared.
        /// </summary>
        public IEnumerator FadeOut()
        {
            BlackScreen = true;
            BlackTex.enabled = true;
            BlackScreenAlpha = 0f;
            while (BlackScreenAlpha < 0.6f)
            {
                yield return null;
                BlackScreenAlpha += Time.deltaTime * 0.8f;
                BlackTex.color = new Color(BlackTex.color.r, BlackTex.color.g, BlackTex.color.b, BlackScreenAlpha);
            }
            BlackScreen = false;
        }

        /// <summary>
        /// Only scores above the stored unsent best count. The record sound, game-over marker and
        /// leaderboard position check also need the score to beat accountRecord, and the check runs
        /// only with no logged user. Every qualifying score is stored with its level, prefs are
        /// marked for saving and SendNewRecords is called.
        /// </summary>
        public void SetRecord(int score, int level)
        {
            if (score > ObscuredPrefs.GetInt("bestRecordNotSent11", 0))
            {
                if (score > accountRecord)
                {
                    MasterAudio.PlaySoundAndForget("NewRecord", 1f, null, 2.2f);
                    if (GameOverSCP.gameObject.activeInHierarchy)
                        GameOverSCP.IsNewRecord();
                    accountRecord = score;
                    if (CBManager.instance.loggedUser == null)
                    {
                        CBManager.instance.OnLeaderboardCheckScorePos += OnCheckScorePos;
                        CBManager.instance.CheckScorePos(Rankings.id, accountRecord.ToString());
                    }
                }
                ObscuredPrefs.SetInt("bestRecordNotSent11", score);
                ObscuredPrefs.SetInt("bestRecordLevelNotSent11", level);
                prefssave = true;
                SendNewRecords();
            }
        }

        /// <summary>
        /// Focus is cleared when the menu changes, so no item from the previous menu stays
        /// selected.
        /// </summary>
        private void SetActiveMenu(Transform newMenu)
        {
            ActiveMenu = newMenu;
            if (ActiveUIITem != null)
            {
                ActiveUIITem.Exit();
                ActiveUIITem = null;
            }
        }

        /// <summary>
        /// Moves gamepad focus left (sign &lt; 0) or right (sign &gt; 0). It acts when padRepeat is
        /// 0 or above 0.8, so a held stick does not repeat at once. A focused horizontal scrollbar
        /// scrolls instead of moving focus. An open error or new-in-this-version dialog pins focus
        /// to its OK button.
        /// </summary>
        public void PressX(float sign)
        {
            if (ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.HorizontalScrollbar)
            {
                if (ControlLogic.instance.padRepeat == 0f || ControlLogic.instance.padRepeat > 0.8f)
                {
                    if (sign > 0f)
                    {
                        ActiveUIITem.GetComponent<tk2dUIScrollbar>().ScrollDownFixed();
                        return;
                    }
                    ActiveUIITem.GetComponent<tk2dUIScrollbar>().ScrollUpFixed();
                }
            }
            else
            {
                if ((paused || gamepaused) && (ControlLogic.instance.padRepeat == 0f || ControlLogic.instance.padRepeat > 0.8f) && !loadingMenu && !menuTransition && ActiveMenu != null)
                {
                    tk2dUIItem[] allItems = ActiveMenu.GetComponentsInChildren<tk2dUIItem>();
                    tk2dUIItem candidate = null;
                    if (showingError)
                    {
                        candidate = MenuError.Find("BtnOK").GetComponent<tk2dUIItem>();
                        if (ActiveUIITem != candidate)
                        {
                            MasterAudio.PlaySoundAndForget("Click");
                            if (ActiveUIITem != null) ActiveUIITem.Exit();
                            ActiveUIITem = candidate;
                            ActiveUIITem.Select();
                        }
                    }
                    else if (showingNewInThisVersion)
                    {
                        candidate = MenuNewInThisVersion.Find("BtnOK").GetComponent<tk2dUIItem>();
                        if (ActiveUIITem != candidate)
                        {
                            MasterAudio.PlaySoundAndForget("Click");
                            if (ActiveUIITem != null) ActiveUIITem.Exit();
                            ActiveUIITem = candidate;
                            ActiveUIITem.Select();
                        }
                    }
                    else if (ActiveUIITem != null)
                    {
                        // Candidates must lie in the pressed direction and not in the focused
                        // item's column. The score is the horizontal distance plus four times the
                        // vertical gap. With sign 1, an item at dx 1 and dy 0 scores 1 and beats
                        // one at dx 0.5 and dy 0.3, which scores 1.7.
                        float currentPos = ActiveUIITem.transform.position.x;
                        float bestDistance = 9999999f;
                        foreach (tk2dUIItem uiitem in allItems)
                        {
                            if (uiitem != ActiveUIITem && uiitem.Selectable != tk2dUIItem.SelectableUI.None && !Mathf.Approximately(ActiveUIITem.transform.position.x, uiitem.transform.position.x))
                            {
                                float distance = (uiitem.transform.position.x - currentPos) * sign;
                                if (distance > 0f)
                                {
                                    distance += Mathf.Abs(ActiveUIITem.transform.position.y - uiitem.transform.position.y) * 4f;
                                    if (distance < bestDistance)
                                    {
                                        candidate = uiitem;
                                        bestDistance = distance;
                                    }
                                }
                            }
                        }
                        if (candidate != null)
                        {
                            MasterAudio.PlaySoundAndForget("Click");
                            ActiveUIITem.Exit();
                            ActiveUIITem = candidate;
                            ActiveUIITem.Select();
                        }
                    }
                    // When nothing lies that way, or nothing had focus, this picks the minimum of
                    // (x - 9999) * sign, which is the leftmost item for right and the rightmost
                    // for left. Pressing right at the right edge therefore wraps to the left.
                    if (candidate == null)
                    {
                        float bestDistance = 9999999f;
                        candidate = null;
                        foreach (tk2dUIItem uiitem in allItems)
                        {
                            if (uiitem != ActiveUIITem && uiitem.Selectable != tk2dUIItem.SelectableUI.None && (ActiveUIITem == null || !Mathf.Approximately(ActiveUIITem.transform.position.x, uiitem.transform.position.x)))
                            {
                                float distance = (uiitem.transform.position.x - 9999f) * sign;
                                if (distance < bestDistance)
                                {
                                    candidate = uiitem;
                                    bestDistance = distance;
                                }
                            }
                        }
                        if (candidate != null)
                        {
                            MasterAudio.PlaySoundAndForget("Click");
                            if (ActiveUIITem != null)
                            {
                                ActiveUIITem.Exit();
                            }
                            ActiveUIITem = candidate;
                            ActiveUIITem.Select();
                        }
                    }
                    // Keeps the focused language entry in view by turning its height into a scroll
                    // percent of the 7.5078874 range.
                    if (ActiveMenu == LanguagesScreen && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.Image)
                    {
                        float offset = -ActiveUIITem.transform.localPosition.y - 0.0477746f;
                        LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(offset / 7.5078874f);
                    }
                    if (ActiveMenu == OtherSolbeLix && ActiveUIITem != null && ActiveUIITem.Selectable == tk2dUIItem.SelectableUI.OtherGames)
                    {
                        // The scroll range grows by 1.75 per other game after a -2.35 base. With
                        // three games, the offset from 0.7946167 is divided by 2.9.
                        float offset = ActiveUIITem.transform.localPosition.x - 0.7946167f;
                        OtherSolbeLix.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(offset / (-2.35f + otherSolbeLixCount * 1.75f));
                    }
                }
            }
        }
    }
}

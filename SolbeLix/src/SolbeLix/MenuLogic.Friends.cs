/*
 * Drives the friends screens, both leaderboard screens and the sliding error and what's-new panels
 * of the menu. The three friend list requests raise loadingMenu, subscribe a one-shot handler to a
 * CBManager event, start the server call and start the ChangeMenu coroutine by name. Each matching
 * On handler fills its screen from the result, clears loadingMenu and unsubscribes itself. A
 * failed load shows an error, stops ChangeMenu and returns to the main menu. Lists are kept in
 * fields and paged six rows at a time using pooled rows, and each row's object name is its index
 * in the full array, which click handlers parse back to find the user.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;
using TMPro;
using System.Security;
using DarkTonic.MasterAudio;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolbeLix
{
    public partial class MenuLogic : MonoBehaviour
    {

        /// <summary>
        /// Fills the friends leaderboard with up to ten pooled rows, or on error shows a message
        /// and leaves for the main menu. Either way it clears loadingMenu and detaches itself from
        /// OnLeaderboardFriendHighscore, so it runs once per subscription.
        /// </summary>
        private void OnFriendRankingsLoaded(CBLeaderboardScore[] scores, int count, int pagesCount, string error)
        {
            if (error != null)
            {
                // Only this exact resolver message, or any message containing
                // UnknownHostException, counts as a connection failure; every other error text
                // gets the generic action error key.
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }

                // ChangeMenu is started by its string name, which is what lets this string-based
                // StopCoroutine halt it; the half-finished transition is abandoned and
                // menuTransition is cleared before heading back to the main menu.
                StopCoroutine("ChangeMenu");
                menuTransition = false;
                StartCoroutine(ReturnToMainMenu());
            }
            else
            {

                FriendsRankingsScreen.gameObject.SetActive(true);

                // rankingsPage counts from 1 here, unlike the friend lists below, which count
                // pages from 0.
                if (rankingsPage == 1)
                {
                    FriendsRankingsScreen.Find("BtnPrevious").gameObject.SetActive(false);
                }
                else
                {
                    FriendsRankingsScreen.Find("BtnPrevious").gameObject.SetActive(true);
                }

                // Next is hidden once the current page reaches the server's pagesCount, for
                // example on page 3 of 3, or past it.
                if (rankingsPage >= pagesCount)
                {
                    FriendsRankingsScreen.Find("BtnNext").gameObject.SetActive(false);
                }
                else
                {
                    FriendsRankingsScreen.Find("BtnNext").gameObject.SetActive(true);
                }

                // Returns every row spawned from the Menus pool, whatever screen it was parented
                // to, so the rows from the previous page never stay visible under the new ones.
                PoolManager.Pools["Menus"].DespawnAll();

                // RankingAlone is shown only when the first page holds one to three entries; on
                // any later page, or with zero or more than three entries, it is hidden.
                if (count >= 1 && count <= 3 && rankingsPage == 1)
                {
                    FriendsRankingsScreen.Find("RankingAlone").gameObject.SetActive(true);
                }
                else
                {
                    FriendsRankingsScreen.Find("RankingAlone").gameObject.SetActive(false);
                }

                if (count == 0)
                {
                    FriendsRankingsScreen.Find("NoRankings").gameObject.SetActive(true);
                }
                else
                {

                    FriendsRankingsScreen.Find("NoRankings").gameObject.SetActive(false);

                    // Draws at most ten rows and bounds the loop by scores.Length rather than
                    // count, so a count larger than the array cannot index past its end.
                    for (int i = 0; i < Mathf.Min(10, scores.Length); i++)
                    {

                        CBLeaderboardScore score = scores[i];

                        // Rows stack downward 0.15 units apart; row 3 sits at y = -0.45, and z
                        // -0.1 places it just in front of the screen.
                        Transform row = PoolManager.Pools["Menus"].Spawn("Rank");
                        row.parent = FriendsRankingsScreen;
                        // The row is named after its index, matching how the friend lists name
                        // their rows.
                        row.gameObject.name = i.ToString();
                        row.localPosition = new Vector3(0, -i * 0.15f, -0.1f);

                        TextMeshPro txtNumbMesh = row.Find("1Number").GetComponent<TextMeshPro>();
                        txtNumbMesh.text = "#" + score.rank.ToString();

                        TextMeshPro txtUserMesh = row.Find("2User").GetComponent<TextMeshPro>();
                        TextMeshPro txtScoreMesh = row.Find("3Score").GetComponent<TextMeshPro>();
                        txtUserMesh.text = score.user.username;
                        int scoreValue;
                        // A numeric score is shown with group separators from the N0 format, so
                        // "1234567" at level 4 becomes "1,234,567 (4)" in a comma culture; a
                        // non-numeric score is shown as received.
                        if (int.TryParse(score.score, out scoreValue))
                        {
                            txtScoreMesh.text = scoreValue.ToString("N0") + " (" + score.level + ")";
                        }
                        else
                        {
                            txtScoreMesh.text = score.score + " (" + score.level + ")";
                        }

                        // The logged-in user's own row gets the fontGradients[6] material on all
                        // three texts.
                        if (score.user.id == CBManager.instance.loggedUser.id)
                        {
                            txtNumbMesh.fontSharedMaterial = fontGradients[6];
                            txtUserMesh.fontSharedMaterial = fontGradients[6];
                            txtScoreMesh.fontSharedMaterial = fontGradients[6];
                        }
                        else
                        {
                            // Pooled rows keep the material from their last use, so another user's
                            // row is switched back to fontGradients[2] whenever it still carries a
                            // different one; checking one text suffices because all three are
                            // always set together.
                            if (txtNumbMesh.fontSharedMaterial != fontGradients[2])
                            {
                                txtNumbMesh.fontSharedMaterial = fontGradients[2];
                                txtUserMesh.fontSharedMaterial = fontGradients[2];
                                txtScoreMesh.fontSharedMaterial = fontGradients[2];
                            }
                        }
                    }
                }
            }

            // Cleared on both the success and the error path.
            loadingMenu = false;

            CBManager.instance.OnLeaderboardFriendHighscore -= OnFriendRankingsLoaded;
        }

        /// <summary>
        /// Same flow as the friends leaderboard, but it shows no paging buttons or RankingAlone,
        /// leaves the user column blank and draws every row with fontGradients[6]; it detaches
        /// itself from OnLeaderboardOwnHighscore when done.
        /// </summary>
        private void OnOwnRankingsLoaded(CBLeaderboardScore[] scores, int count, int pagesCount, string error)
        {
            if (error != null)
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }

                StopCoroutine("ChangeMenu");
                menuTransition = false;
                StartCoroutine(ReturnToMainMenu());
            }
            else
            {

                Your10BestScoresScreen.gameObject.SetActive(true);

                PoolManager.Pools["Menus"].DespawnAll();

                if (count == 0)
                {
                    Your10BestScoresScreen.Find("NoRankings").gameObject.SetActive(true);
                }
                else
                {

                    Your10BestScoresScreen.Find("NoRankings").gameObject.SetActive(false);

                    for (int i = 0; i < Mathf.Min(10, scores.Length); i++)
                    {

                        CBLeaderboardScore score = scores[i];

                        Transform row = PoolManager.Pools["Menus"].Spawn("Rank");
                        row.parent = Your10BestScoresScreen;
                        row.gameObject.name = i.ToString();
                        row.localPosition = new Vector3(0, -i * 0.15f, -0.1f);

                        TextMeshPro txtNumbMesh = row.Find("1Number").GetComponent<TextMeshPro>();
                        txtNumbMesh.text = "#" + score.rank.ToString();

                        TextMeshPro txtUserMesh = row.Find("2User").GetComponent<TextMeshPro>();
                        TextMeshPro txtScoreMesh = row.Find("3Score").GetComponent<TextMeshPro>();
                        // The user column is emptied because a pooled row may still hold a name
                        // from an earlier use.
                        txtUserMesh.text = string.Empty;
                        int scoreValue;
                        if (int.TryParse(score.score, out scoreValue))
                        {
                            txtScoreMesh.text = scoreValue.ToString("N0") + " (" + score.level + ")";
                        }
                        else
                        {
                            txtScoreMesh.text = score.score + " (" + score.level + ")";
                        }

                        // Material is only reassigned when the pooled row does not already carry
                        // fontGradients[6].
                        if (txtNumbMesh.fontSharedMaterial != fontGradients[6])
                        {
                            txtNumbMesh.fontSharedMaterial = fontGradients[6];
                            txtUserMesh.fontSharedMaterial = fontGradients[6];
                            txtScoreMesh.fontSharedMaterial = fontGradients[6];
                        }
                    }
                }
            }

            loadingMenu = false;

            CBManager.instance.OnLeaderboardOwnHighscore -= OnOwnRankingsLoaded;
        }

        /// <summary>
        /// Only switches the menu; there is no server call and, unlike the other requests, no
        /// menuTransition check.
        /// </summary>
        public void RequestAddFriends()
        {
            StartCoroutine("ChangeMenu", UIGroup.AddFriends);
        }

        /// <summary>
        /// Loads pending friendship requests; ignored while menuTransition is set.
        /// </summary>
        public void RequestCheckNewFriends()
        {
            if (menuTransition)
                return;

            loadingMenu = true;
            PleaseWait(1.5f);
            // The handler is attached before LoadContacts is called, so the result is caught even
            // if the event is raised during the call.
            CBManager.instance.OnContactsLoaded += OnCheckFriendsLoaded;
            CBManager.instance.LoadContacts(CBManager.instance.loggedUser, CBManager.eContactType.Request);

            StartCoroutine("ChangeMenu", UIGroup.CheckNewFriends);
        }

        public void NextCheckFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            // The page is not range-checked here; LoadCheckFriendsPage clamps it, so Next on the
            // last page simply redraws that page.
            LoadCheckFriendsPage(checkFriendsPage + 1);
        }

        public void PreviousCheckFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            LoadCheckFriendsPage(checkFriendsPage - 1);
        }

        /// <summary>
        /// Sends an ignore for the request whose row holds the clicked button; menuTransition is
        /// set at once, so a second click cannot overwrite removingFriend before OnFriendIgnored
        /// reads it.
        /// </summary>
        public void IgnoreFriendClick(tk2dUIItem button)
        {
            if (menuTransition)
                return;

            // The button is a child of the row, and the row's name is its index in the whole
            // friendshipRequestList, not its position on the page, so it can index the array
            // directly.
            if (int.TryParse(button.transform.parent.gameObject.name, out removingFriend))
            {
                MasterAudio.PlaySoundAndForget("Click");
                menuTransition = true;
                loadingMenu = true;
                PleaseWait(1.5f);
                CBManager.instance.OnContactAdded += OnFriendIgnored;
                CBManager.instance.SaveContact(friendshipRequestList[removingFriend].username, CBManager.eContactType.Ignore);
            }
        }

        public void AcceptFriendClick(tk2dUIItem button)
        {
            if (menuTransition)
                return;

            if (int.TryParse(button.transform.parent.gameObject.name, out removingFriend))
            {
                MasterAudio.PlaySoundAndForget("Click");
                menuTransition = true;
                loadingMenu = true;
                PleaseWait(1.5f);
                CBManager.instance.OnContactAdded += OnFriendAccepted;
                CBManager.instance.SaveContact(friendshipRequestList[removingFriend].username, CBManager.eContactType.Friend);
            }
        }

        /// <summary>
        /// Redraws one page of pending requests from friendshipRequestList, six rows per page, with
        /// pages counted from 0.
        /// </summary>
        public void LoadCheckFriendsPage(int page)
        {

            // Cap the page to the valid range
            if (page < 0)
                page = 0;
            // The last page is (Length - 1) / 6: 13 requests give 12 / 6 = 2, so pages 0 to 2.
            // With no requests, -1 / 6 truncates to 0 in integer division, so the page becomes 0.
            if (page > (friendshipRequestList.Length - 1) / 6)
                page = (friendshipRequestList.Length - 1) / 6;

            checkFriendsPage = page;

            CheckNewFriendsScreen.gameObject.SetActive(true);

            if (page == 0)
            {
                CheckNewFriendsScreen.Find("BtnPrevious").gameObject.SetActive(false);
            }
            else
            {
                CheckNewFriendsScreen.Find("BtnPrevious").gameObject.SetActive(true);
            }

            // Next is hidden on the last page; with an empty list both buttons are hidden because
            // page 0 is also the last page.
            if (page == (friendshipRequestList.Length - 1) / 6)
            {
                CheckNewFriendsScreen.Find("BtnNext").gameObject.SetActive(false);
            }
            else
            {
                CheckNewFriendsScreen.Find("BtnNext").gameObject.SetActive(true);
            }

            PoolManager.Pools["Menus"].DespawnAll();

            // An empty list shows only the newFriendsNoRequests message, with no rows.
            if (friendshipRequestList.Length == 0)
            {
                newFriendsNoRequests.SetActive(true);
            }
            else
            {
                newFriendsNoRequests.SetActive(false);

                int counter = 0;
                // On page 2 of 13 requests the limit is min(18, 13) = 13, so only index 12 is
                // drawn.
                int limit = Mathf.Min(page * 6 + 6, friendshipRequestList.Length);

                for (int i = page * 6; i < limit; i++)
                {
                    CBUser user = friendshipRequestList[i];

                    Transform row = PoolManager.Pools["Menus"].Spawn("NewFriendRequest");
                    row.parent = CheckNewFriendsScreen;
                    row.gameObject.name = i.ToString();
                    // counter restarts at 0 on each page, so the first row of every page sits at
                    // the top and later rows step down 0.24 units each.
                    row.localPosition = new Vector3(0, -counter * 0.24f, -0.1f);

                    TextMeshPro txtUserMesh = row.Find("1User").GetComponent<TextMeshPro>();
                    txtUserMesh.text = user.username;

                    // Rows come from a pool and may already hold these handlers from an earlier
                    // spawn; removing before adding keeps exactly one subscription per button, so
                    // one click sends one request.
                    row.Find("BtnIgnore").GetComponent<tk2dUIItem>().OnClickUIItem -= IgnoreFriendClick;
                    row.Find("BtnIgnore").GetComponent<tk2dUIItem>().OnClickUIItem += IgnoreFriendClick;
                    row.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem -= AcceptFriendClick;
                    row.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem += AcceptFriendClick;

                    counter++;
                }
            }
        }

        /// <summary>
        /// Shows a notice when the contact load returned at least one entry without error, then
        /// detaches itself from OnContactsLoaded.
        /// </summary>
        private void OnCheckFriendsInit(CBUser[] users, string error)
        {
            if (error == null && users.Length > 0)
            {
                ShowSuccess("TXTNEWFRIENDSPENDING");
            }

            CBManager.instance.OnContactsLoaded -= OnCheckFriendsInit;
        }

        /// <summary>
        /// Stores the loaded requests and draws page 0, or on error shows the message and returns
        /// to the main menu.
        /// </summary>
        private void OnCheckFriendsLoaded(CBUser[] users, string error)
        {
            if (error != null)
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }

                StopCoroutine("ChangeMenu");
                menuTransition = false;
                StartCoroutine(ReturnToMainMenu());
            }
            else
            {

                // The array replaces any earlier list, and its indices become the row names that
                // later clicks parse.
                friendshipRequestList = users;
                LoadCheckFriendsPage(0);
            }

            // Cleared and unsubscribed on both paths, so each RequestCheckNewFriends call is
            // handled once.
            loadingMenu = false;
            CBManager.instance.OnContactsLoaded -= OnCheckFriendsLoaded;
        }

        /// <summary>
        /// Finishes an ignore request, removing the entry locally on success so the list does not
        /// have to be reloaded.
        /// </summary>
        private void OnFriendIgnored(bool success, string error)
        {
            loadingMenu = false;

            if (success)
            {
                ShowSuccess("TXTUSERIGNORED");

                // Remove from friendshipRequestList, so we don't need to reload the page
                CBUser[] newArray = new CBUser[friendshipRequestList.Length - 1];
                int pos = 0;

                // Copies every entry except removingFriend and keeps the order: with 4 entries and
                // removingFriend 1, entries 0, 2 and 3 land in slots 0, 1 and 2.
                for (int i = 0; i < friendshipRequestList.Length; i++)
                {
                    if (i != removingFriend)
                    {
                        newArray[pos] = friendshipRequestList[i];
                        pos++;
                    }
                }

                friendshipRequestList = newArray;
                // Redrawing the same page re-clamps it: if the only request on page 1 was removed,
                // 6 requests remain, (6 - 1) / 6 = 0, and page 0 is shown.
                LoadCheckFriendsPage(checkFriendsPage);
            }
            else
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }
            }

            CBManager.instance.OnContactAdded -= OnFriendIgnored;
            // Cleared last, after unsubscribing, so list clicks are accepted again.
            menuTransition = false;
        }

        /// <summary>
        /// Same flow as OnFriendIgnored, but with the accepted message; the entry leaves the
        /// pending list because it is now a friend.
        /// </summary>
        private void OnFriendAccepted(bool success, string error)
        {
            loadingMenu = false;

            if (success)
            {
                ShowSuccess("TXTADDEDANEWFRIEND");

                // Remove from friendshipRequestList, so we don't need to reload the page
                CBUser[] newArray = new CBUser[friendshipRequestList.Length - 1];
                int pos = 0;

                for (int i = 0; i < friendshipRequestList.Length; i++)
                {
                    if (i != removingFriend)
                    {
                        newArray[pos] = friendshipRequestList[i];
                        pos++;
                    }
                }

                friendshipRequestList = newArray;
                LoadCheckFriendsPage(checkFriendsPage);
            }
            else
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }
            }

            CBManager.instance.OnContactAdded -= OnFriendAccepted;
            menuTransition = false;
        }

        /// <summary>
        /// Loads the accepted friends list; ignored while menuTransition is set.
        /// </summary>
        public void RequestFriendsList()
        {
            if (menuTransition)
                return;

            loadingMenu = true;
            PleaseWait(1.5f);
            CBManager.instance.OnContactsLoaded += OnFriendsLoaded;
            CBManager.instance.LoadContacts(CBManager.instance.loggedUser, CBManager.eContactType.Friend);

            StartCoroutine("ChangeMenu", UIGroup.FriendsList);
        }

        public void NextFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            LoadFriendsPage(friendsListPage + 1);
        }

        public void PreviousFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            LoadFriendsPage(friendsListPage - 1);
        }

        /// <summary>
        /// Does nothing unless the FB session is logged in, as well as when a menu transition is
        /// running.
        /// </summary>
        public void RequestNewFBFriendsList()
        {
            if (menuTransition || !FB.IsLoggedIn)
                return;

            loadingMenu = true;
            PleaseWait(1.5f);
            CBManager.instance.OnNewFBFriendsLoaded += OnNewFBFriendsLoaded;
            CBManager.instance.LoadNewFBFriends(CBManager.instance.loggedUser);

            StartCoroutine("ChangeMenu", UIGroup.NewFBFriendsList);
        }

        public void NextNewFBFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            // LoadNewFBFriendsPage clamps out-of-range pages.
            LoadNewFBFriendsPage(FBfriendsListPage + 1);
        }

        public void PreviousNewFBFriendsPage()
        {
            MasterAudio.PlaySoundAndForget("Click");
            LoadNewFBFriendsPage(FBfriendsListPage - 1);
        }

        /// <summary>
        /// Unlike the other list clicks, it also refuses while loadingMenu is set, and it stores
        /// the row index in addingFBFriend instead of removingFriend.
        /// </summary>
        public void AddNewFBFriendClick(tk2dUIItem button)
        {
            if (menuTransition || loadingMenu)
                return;

            if (int.TryParse(button.transform.parent.gameObject.name, out addingFBFriend))
            {
                MasterAudio.PlaySoundAndForget("Click");
                menuTransition = true;
                loadingMenu = true;
                PleaseWait(1.5f);
                CBManager.instance.OnContactAdded += OnAddFBFriend;
                CBManager.instance.SaveContact(FBfriendsList[addingFBFriend].username, CBManager.eContactType.Friend);
            }
        }

        /// <summary>
        /// Flags are reset and the handler detached before branching, so both outcomes leave the
        /// menu ready for the next click.
        /// </summary>
        private void OnAddFBFriend(bool success, string error)
        {
            menuTransition = false;
            loadingMenu = false;
            CBManager.instance.OnContactAdded -= OnAddFBFriend;

            if (success)
            {
                ShowSuccess("TXTADDEDANEWFRIEND");

                // Remove from FBfriendsList, so we don't need to reload the page
                CBUser[] newArray = new CBUser[FBfriendsList.Length - 1];
                int pos = 0;

                for (int i = 0; i < FBfriendsList.Length; i++)
                {
                    if (i != addingFBFriend)
                    {
                        newArray[pos] = FBfriendsList[i];
                        pos++;
                    }
                }

                FBfriendsList = newArray;
                LoadNewFBFriendsPage(FBfriendsListPage);
            }
            else
            {
                // These two server messages are matched exactly and get their own text keys;
                // anything else falls through to the connection check and then the generic error.
                if (error == "You cannot add yourself as contact")
                {
                    StartCoroutine("ShowError", "TXTCANTADDYOURSELF");
                }
                else if (error == "This user does not exist")
                {
                    StartCoroutine("ShowError", "TXTUSERNOTFOUND");
                }
                else if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }
            }
        }

        /// <summary>
        /// Pages FBfriendsList six rows at a time with the same clamping and row layout as
        /// LoadCheckFriendsPage, but with an add button only.
        /// </summary>
        public void LoadNewFBFriendsPage(int page)
        {

            // Cap the page to the valid range
            if (page < 0)
                page = 0;
            // For 7 users the last page is 6 / 6 = 1, so a request for page 5 shows page 1.
            if (page > (FBfriendsList.Length - 1) / 6)
                page = (FBfriendsList.Length - 1) / 6;

            FBfriendsListPage = page;

            NewFBFriendsListScreen.gameObject.SetActive(true);

            if (page == 0)
            {
                NewFBFriendsListScreen.Find("BtnPrevious").gameObject.SetActive(false);
            }
            else
            {
                NewFBFriendsListScreen.Find("BtnPrevious").gameObject.SetActive(true);
            }

            if (page == (FBfriendsList.Length - 1) / 6)
            {
                NewFBFriendsListScreen.Find("BtnNext").gameObject.SetActive(false);
            }
            else
            {
                NewFBFriendsListScreen.Find("BtnNext").gameObject.SetActive(true);
            }

            PoolManager.Pools["Menus"].DespawnAll();

            if (FBfriendsList.Length == 0)
            {
                NewFBFriendsListScreen.Find("NoFriends").gameObject.SetActive(true);
            }
            else
            {
                NewFBFriendsListScreen.Find("NoFriends").gameObject.SetActive(false);

                int counter = 0;
                int limit = Mathf.Min(page * 6 + 6, FBfriendsList.Length);

                for (int i = page * 6; i < limit; i++)
                {
                    CBUser user = FBfriendsList[i];

                    Transform row = PoolManager.Pools["Menus"].Spawn("NewFBFriend");
                    row.parent = NewFBFriendsListScreen;
                    row.gameObject.name = i.ToString();
                    row.localPosition = new Vector3(0, -counter * 0.24f, -0.1f);

                    TextMeshPro txtUserMesh = row.Find("1User").GetComponent<TextMeshPro>();
                    txtUserMesh.text = user.username;

                    // Removing before adding keeps one click handler on a reused pooled button.
                    row.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem -= AddNewFBFriendClick;
                    row.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem += AddNewFBFriendClick;

                    counter++;
                }
            }
        }

        /// <summary>
        /// Detaches before doing anything else, so the handler never runs twice for one request.
        /// </summary>
        private void OnNewFBFriendsLoaded(CBUser[] users, string error)
        {

            CBManager.instance.OnNewFBFriendsLoaded -= OnNewFBFriendsLoaded;

            if (error != null)
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }

                StopCoroutine("ChangeMenu");
                menuTransition = false;
                StartCoroutine(ReturnToMainMenu());
            }
            else
            {
                // Replaces the whole list; the row names drawn from it are indices into this new
                // array.
                FBfriendsList = users;
                LoadNewFBFriendsPage(0);
            }

            loadingMenu = false;
        }

        /// <summary>
        /// Sends a removal for the friend on the clicked row, sharing removingFriend with the
        /// ignore and accept clicks; menuTransition guards it until OnFriendRemoved resets it.
        /// </summary>
        public void RemoveFriendClick(tk2dUIItem button)
        {
            if (menuTransition)
                return;

            if (int.TryParse(button.transform.parent.gameObject.name, out removingFriend))
            {
                MasterAudio.PlaySoundAndForget("Click");
                menuTransition = true;
                loadingMenu = true;
                PleaseWait(1.5f);
                CBManager.instance.OnContactRemoved += OnFriendRemoved;
                // The contact is identified to the server by username, not by index.
                CBManager.instance.RemoveContact(friendsList[removingFriend].username);
            }
        }

        /// <summary>
        /// Pages friendsList six rows at a time, counting from 0, with a remove button on each row.
        /// </summary>
        public void LoadFriendsPage(int page)
        {

            // Cap the page to the valid range
            if (page < 0)
                page = 0;
            // The largest page index is (Length - 1) / 6; with 6 friends that is 0, and with 7 it
            // is 1.
            if (page > (friendsList.Length - 1) / 6)
                page = (friendsList.Length - 1) / 6;

            friendsListPage = page;

            FriendsListScreen.gameObject.SetActive(true);

            if (page == 0)
            {
                FriendsListScreen.Find("BtnPrevious").gameObject.SetActive(false);
            }
            else
            {
                FriendsListScreen.Find("BtnPrevious").gameObject.SetActive(true);
            }

            if (page == (friendsList.Length - 1) / 6)
            {
                FriendsListScreen.Find("BtnNext").gameObject.SetActive(false);
            }
            else
            {
                FriendsListScreen.Find("BtnNext").gameObject.SetActive(true);
            }

            PoolManager.Pools["Menus"].DespawnAll();

            if (friendsList.Length == 0)
            {
                FriendsListScreen.Find("NoFriends").gameObject.SetActive(true);
            }
            else
            {
                FriendsListScreen.Find("NoFriends").gameObject.SetActive(false);

                int counter = 0;
                int limit = Mathf.Min(page * 6 + 6, friendsList.Length);

                for (int i = page * 6; i < limit; i++)
                {
                    CBUser user = friendsList[i];

                    Transform row = PoolManager.Pools["Menus"].Spawn("FriendListMember");
                    row.parent = FriendsListScreen;
                    row.gameObject.name = i.ToString();
                    row.localPosition = new Vector3(0, -counter * 0.24f, -0.1f);

                    TextMeshPro txtUserMesh = row.Find("1User").GetComponent<TextMeshPro>();
                    txtUserMesh.text = user.username;

                    row.Find("BtnRemove").GetComponent<tk2dUIItem>().OnClickUIItem -= RemoveFriendClick;
                    row.Find("BtnRemove").GetComponent<tk2dUIItem>().OnClickUIItem += RemoveFriendClick;

                    counter++;
                }
            }
        }

        /// <summary>
        /// Stores the loaded friends and shows page 0, or on error reports it and returns to the
        /// main menu; it always clears loadingMenu and unsubscribes.
        /// </summary>
        private void OnFriendsLoaded(CBUser[] users, string error)
        {
            if (error != null)
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }

                StopCoroutine("ChangeMenu");
                menuTransition = false;
                StartCoroutine(ReturnToMainMenu());
            }
            else
            {

                friendsList = users;
                LoadFriendsPage(0);
            }

            loadingMenu = false;
            CBManager.instance.OnContactsLoaded -= OnFriendsLoaded;
        }

        /// <summary>
        /// Finishes a removal, dropping the entry at removingFriend locally on success.
        /// </summary>
        private void OnFriendRemoved(bool success, string error)
        {
            loadingMenu = false;

            if (success)
            {
                ShowSuccess("TXTFRIENDREMOVED");

                // Remove from friendsList, so we don't need to reload the page
                CBUser[] newArray = new CBUser[friendsList.Length - 1];
                int pos = 0;

                for (int i = 0; i < friendsList.Length; i++)
                {
                    if (i != removingFriend)
                    {
                        newArray[pos] = friendsList[i];
                        pos++;
                    }
                }

                friendsList = newArray;
                // The current page is redrawn and clamped, so removing the last friend on a page
                // moves the view to the previous one.
                LoadFriendsPage(friendsListPage);
            }
            else
            {
                if (error == "Could not resolve host: games.solbelix.example; No data record of requested type" || error.Contains("UnknownHostException"))
                {
                    StartCoroutine("ShowError", "TXTERRORINCONNECTION");
                }
                else
                {
                    StartCoroutine("ShowError", "TXTERRORINACTION");
                }
            }

            CBManager.instance.OnContactRemoved -= OnFriendRemoved;
            menuTransition = false;
        }

        /// <summary>
        /// Only switches the menu, with no menuTransition check.
        /// </summary>
        public void RequestExit()
        {
            StartCoroutine("ChangeMenu", UIGroup.ExitGame);
        }

        /// <summary>
        /// Logs out of the game account and the FB session.
        /// </summary>
        public void SolbeLixLogOut()
        {

            // Account work runs only when a user is logged in; the FB logout and hiding the FB
            // friends button below run either way.
            if (CBManager.instance.loggedUser != null)
            {

                CBManager.instance.Logout();

                // The stored login keys are deleted so no saved credentials remain after logout.
                accountRecord = 0;
                ObscuredPrefs.DeleteKey("EPUsername");
                ObscuredPrefs.DeleteKey("EPPass");

                // UpgradesScreen is switched on only for the duration of UpdateUpgrades and hidden
                // again afterwards.
                UpgradesScreen.gameObject.SetActive(true);

                // Both upgrade levels come from prefs with a default of 1 and must lie in 1 to 5;
                // a stored 0 or 6 is reset to 1.
                explosionSize = ObscuredPrefs.GetInt("explosionSize", 1);
                if (explosionSize <= 0 || explosionSize >= 6)
                    explosionSize = 1;

                explosionTime = ObscuredPrefs.GetInt("explosionTime", 1);
                if (explosionTime <= 0 || explosionTime >= 6)
                    explosionTime = 1;

                UpdateUpgrades();

                UpgradesScreen.gameObject.SetActive(false);

                // ReturnToMainMenu is started before the logout notice is shown.
                StartCoroutine(ReturnToMainMenu());
                ShowSuccess("TXTLOGGEDOUTOK");
            }

            if (FB.IsLoggedIn)
            {
                FB.Logout();
            }

            // The FB friends button is hidden even when no account was logged in.
            SolbeLixFriendsFromFBBtn.SetActive(false);
        }

        /// <summary>
        /// Slides the error panel off the left side at 10 units per second; it does nothing while
        /// another error slide is running or when the panel is already at or left of x = -1.8.
        /// </summary>
        public IEnumerator DismissError()
        {
            if (errorTransition)
                yield break;

            // errorTransition is raised before the position check, so the early exit below has to
            // clear it again.
            errorTransition = true;

            if (MenuError.localPosition.x <= -1.8f)
            {
                errorTransition = false;
                yield break;
            }

            showingError = false;
            MasterAudio.PlaySoundAndForget("Click");

            // When the current menu is RetryBuyReturn, that coroutine starts alongside the slide.
            if (currentMenu == UIGroup.RetryBuyReturn)
            {
                StartCoroutine(RetryBuyReturn());
            }

            // Starting from the resting x of -1.74, the panel travels 4 units, about 0.4 seconds;
            // the loop can overshoot -5.74 by one frame's step, so the position is snapped
            // afterwards.
            while (MenuError.localPosition.x > -5.74f)
            {
                yield return null;
                MenuError.Translate(new Vector3(-10f * Time.deltaTime, 0, 0));
            }
            MenuError.localPosition = new Vector3(-5.74f, MenuError.localPosition.y, MenuError.localPosition.z);

            errorTransition = false;
        }

        /// <summary>
        /// Slides the error panel in with the localized text for key Err; a call made while another
        /// error slide runs is dropped rather than queued.
        /// </summary>
        public IEnumerator ShowError(string Err)
        {
            if (errorTransition)
                yield break;

            errorTransition = true;

            // If a previous error is still on screen (x past -1.8), it slides out first so the new
            // text never changes while visible.
            if (MenuError.localPosition.x > -1.8f)
            {
                while (MenuError.localPosition.x > -5.74f)
                {
                    yield return null;
                    MenuError.Translate(new Vector3(-10f * Time.deltaTime, 0, 0));
                }
                MenuError.localPosition = new Vector3(-5.74f, MenuError.localPosition.y, MenuError.localPosition.z);
            }

            // The key is looked up with Language.Get and replaces the panel text.
            MenuErrorTXT.text = Language.Get(Err);
            // Each entry starts from x = -4.14, not from the exit point -5.74, so the slide in is
            // 2.4 units, about 0.24 seconds at 10 units per second.
            MenuError.localPosition = new Vector3(-4.14f, MenuError.localPosition.y, MenuError.localPosition.z);

            while (MenuError.localPosition.x < -1.74f)
            {
                yield return null;
                MenuError.Translate(new Vector3(10f * Time.deltaTime, 0f, 0));
            }
            // Snaps to the resting x of -1.74, which is right of the -1.8 threshold that
            // DismissError and this method use to tell a shown panel.
            MenuError.localPosition = new Vector3(-1.74f, MenuError.localPosition.y, MenuError.localPosition.z);

            // showingError is set only once the panel has fully arrived.
            showingError = true;
            errorTransition = false;
        }

        /// <summary>
        /// Slides the what's-new panel out and fades its overlay; it does nothing when the panel is
        /// already at or left of x = -1.8.
        /// </summary>
        public IEnumerator DismissNewInThisVersion()
        {
            if (MenuNewInThisVersion.localPosition.x <= -1.8f)
                yield break;

            showingNewInThisVersion = false;
            MasterAudio.PlaySoundAndForget("Click");

            // The fade starts from the overlay's current alpha.
            float alpha = newInThisVersionOverlay.color.a;

            while (MenuNewInThisVersion.localPosition.x > -5.74f)
            {
                yield return null;
                // Alpha drops 15 per second and is held at 0, so an overlay starting at alpha 1 is
                // clear after about 0.07 seconds, well before the 0.4-second slide ends.
                alpha -= Time.deltaTime * 15f;
                if (alpha < 0)
                    alpha = 0;
                // The overlay colour becomes white at the new alpha, whatever colour it had
                // before.
                newInThisVersionOverlay.color = new Color(1f, 1f, 1f, alpha);
                MenuNewInThisVersion.Translate(new Vector3(-10f * Time.deltaTime, 0, 0));
            }
            MenuNewInThisVersion.localPosition = new Vector3(-5.74f, MenuNewInThisVersion.localPosition.y, MenuNewInThisVersion.localPosition.z);

            // The panel is deactivated only after it has been snapped to x = -5.74.
            MenuNewInThisVersion.gameObject.SetActive(false);
        }
    }
}

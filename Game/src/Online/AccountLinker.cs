/*
 * Handles each SNS connection check raised by SocialManager once OnStart has subscribed.
 * SnsLoginHandler gets the federation credential, refreshes the account's credential list and asks
 * the server for SNS info. It then links the credential to the current account, or switches or
 * merges when there is a clash. When the player must decide, the pending AccountConflict is
 * exposed through a property and an event, and the handler waits until the UI resolves it. Remote
 * switches and merges delete local progress, disconnect and post a game restart; most failures log
 * the SNS out.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Game.Components;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Online
{
    [Component("Online/Account Linker")]
    public class AccountLinker : Component, IFastAccess
    {
        /// <summary>
        /// Cancel is 0, so a default-valued choice means cancel.
        /// </summary>
        public enum EAccountLinkerChoice
        {
            Cancel = 0,
            SwitchRemote,
            MergeLocal,
            MergeRemote,
        }

        /// <summary>
        /// SnsLoginHandler sets Switch when the credential type is already known locally, and
        /// Conflict when a plain link returns HTTP 409.
        /// </summary>
        public enum ESNSConflictMode
        {
            Switch = 0,
            Conflict,
            Unknown
        }

        /// <summary>
        /// Filled from the server's SNS_INFO JSON answer; name, canMerge, canSwitch and
        /// conflictMode are then overwritten locally before the info reaches a conflict.
        /// </summary>
        public struct SnsInfo
        {
            public long gold;
            public int levelsCompleted;
            public string selectedCharacter;
            public bool canMerge;
            public bool canSwitch;
            public bool hasProfile;
            public bool success;
            public int characterCount;
            public string name;
            public ESNSConflictMode conflictMode;
            public System.Collections.Generic.List<string> credentials;
        }

        /// <summary>
        /// Raised with the credential only when a fresh link returns OK.
        /// </summary>
        public event Action<string> OnNewAccountLinked;
        /// <summary>
        /// Set while a conflict waits for the player and cleared once it resolves;
        /// RaiseAccountConflict keeps at most one at a time.
        /// </summary>
        public AccountConflict AccountConflict { get; private set; }
        public event EventHandler<AccountConflict> AccountConflicted;
        /// <summary>
        /// Raised with the player's choice after a conflict resolves normally, not when it is
        /// cancelled.
        /// </summary>
        public event EventHandler<EAccountLinkerChoice> AccountConflictResolved;

        public override void OnStart()
        {
            GameApplication.Instance.GetSystem<SocialManager>().OnSNSConnectionChecked += OnSnsLoginChecked;
        }

        /// <summary>
        /// Removes the handler added in OnStart, so a stopped component receives no more checks.
        /// </summary>
        public override void OnStop()
        {
            GameApplication.Instance.GetSystem<SocialManager>().OnSNSConnectionChecked -= OnSnsLoginChecked;
        }

        /// <summary>
        /// This is async void because it serves as an event handler. A cancellation from a
        /// superseded conflict is swallowed. Any other exception skips the finished notification
        /// below.
        /// </summary>
        private async void OnSnsLoginChecked(SocialManager.SNSType type)
        {
            try
            {
                await SnsLoginHandler(type);
            } 
            catch (OperationCanceledException)
            {
                // could be cancelled during conflict handling
            }

            // Fires after a normal return or a cancellation, including the early returns in
            // SnsLoginHandler.
            World.GetGlobalComponent<EventManager>().OnAccountLinkerFinished?.Invoke(type);
        }

        private async Task SnsLoginHandler(SocialManager.SNSType type)
        {
                var social = GameApplication.Instance.GetSystem<SocialManager>();
                var captain = GameApplication.Instance.GetSystem<CaptainPlanet>();
                EasyOnlineComponent easyOnline = GetComponent<EasyOnlineComponent>();
                // Without an EasyOnlineComponent on the same object nothing is linked, and
                // OnSnsLoginChecked still reports the check as finished.
                if (easyOnline == null)
                {
                    return;
                }
                
                (bool success, string credential) = social.GetFederationCredential(type);
                if (success)
                {
                    // The refresh makes IsKnownCredential and KnownCredentials reflect the
                    // server's current list; any non-OK status logs the SNS out.
                    var refreshResult = await easyOnline.RefreshCredentialList();
                    if (refreshResult != HttpStatusCode.OK)
                    {
                        social.Logout(type);
                        return;
                    }

                    // The credential is already linked to this account, so there is nothing to
                    // link.
                    if (easyOnline.IsKnownCredential(credential))
                    {
                        World.GetGlobalComponent<EventManager>().OnReshowStartButton?.Invoke();
                        return;
                    }
                    // SendRPC returns object; any result that is not a MessageJsonParam counts as
                    // failure.
                    object result = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.SNS_INFO, credential);
                    if (!(result is MessageJsonParam answer))
                    {
                        social.Logout(type);
                        return;
                    }

                    var info = answer.Value.ToObject<SnsInfo>();
                    // The display name comes from the SNS session, not from the server answer.
                    info.name = social.GetName(type);

                    if (!info.success)
                    {
                        social.Logout(type);
                        return;
                    }
                    
                    // For AppleSignIn, MergeAccount and SwitchAccount fetch the secret again just
                    // before using it.
                    var secret = GameApplication.Instance.GetSystem<SocialManager>().GetSecret(type);

                    // Goes down the switch path when the new credential's type prefix is already
                    // one of this account's credentials, or when the remote account has a
                    // non-anonymous credential of such a type. Merging is then not offered, and
                    // the player is always asked. A credential without ':' also counts as known.
                    if (IsKnownSNSType(easyOnline, credential) || HasKnownCredentialType(easyOnline, info))
                    {
                        info.canMerge = false;
                        info.canSwitch = true;
                        info.conflictMode = ESNSConflictMode.Switch;
                        EAccountLinkerChoice choice = await RaiseAccountConflict(info);
                        await SwitchAccount(type, info, credential, secret, choice);
                    }
                    else
                    {
                        // This is a plain link attempt with type Error. OK means the link is done,
                        // 409 means another account owns the credential, and any other status
                        // returns silently without logging out.
                        HttpStatusCode linkResult = await easyOnline.LinkCredential(credential,
                            secret, captain.AccessToken, EasyOnlineComponent.ELinkCredentialType.Error);

                        if (linkResult == HttpStatusCode.OK)
                        {
                            OnNewAccountLinked?.Invoke(credential);
                            return;
                        }

                        if (linkResult == HttpStatusCode.Conflict)
                        {
                            info.canMerge = true;
                            info.canSwitch = false;
                            info.conflictMode = ESNSConflictMode.Conflict;

                            // Small progress is resolved without asking. For example, local 1
                            // level and remote 10 gives MergeRemote, and local 5 and remote 0
                            // gives MergeLocal. When both are at most 1, the local check wins and
                            // the result is MergeRemote.
                            if (World.GetGlobalComponent<PlayerSave>().LevelsCompleted <= 1)
                            {
                                // simple: merge with remote account
                                await MergeAccount(type, info, credential, secret,
                                    EAccountLinkerChoice.MergeRemote);
                            }
                            else if (info.levelsCompleted <= 1)
                            {
                                // simple: merge with local account
                                await MergeAccount(type, info, credential, secret,
                                    EAccountLinkerChoice.MergeLocal);
                            }
                            else
                            {
                                // ask the user to merge or switch
                                EAccountLinkerChoice choice = await RaiseAccountConflict(info);
                                // MergeAccount acts only on Cancel, MergeLocal and MergeRemote, so
                                // a SwitchRemote choice reaching it changes nothing.
                                await MergeAccount(type, info, credential, secret, choice);
                            }
                        }
                        else
                        {
                            return; // some error occurred
                        }
                    }
                }
                else
                {
                    World.GetGlobalComponent<EventManager>().OnReshowStartButton?.Invoke();
                }
        }

        private async Task<EAccountLinkerChoice> RaiseAccountConflict(SnsInfo info)
        {
            // Cancelling makes the earlier handler's await throw OperationCanceledException, which
            // OnSnsLoginChecked catches.
            AccountConflict?.Cancel(); // cancel the previous one, only one conflict at a time
            var conflict = new AccountConflict(info);
            AccountConflict = conflict;

            AccountConflicted?.Invoke(this, conflict);
            // Waits until the UI calls Resolve or Cancel on the conflict raised just above.
            EAccountLinkerChoice resolution = await conflict.Resolution;
            // This line is not reached if the conflict is cancelled, so the newer conflict that
            // replaced it stays in the property.
            AccountConflict = null;

            AccountConflictResolved?.Invoke(this, resolution);
            return resolution;
        }

        /// <summary>
        /// Returns true on every path; the caller ignores the value.
        /// </summary>
        private async Task<bool> MergeAccount(SocialManager.SNSType type, SnsInfo info, string credential, string secret, EAccountLinkerChoice choice)
        {
            var social = GameApplication.Instance.GetSystem<SocialManager>();
            var captain = GameApplication.Instance.GetSystem<CaptainPlanet>();
            EasyOnlineComponent easyOnline = GetComponent<EasyOnlineComponent>();
            if (choice == EAccountLinkerChoice.Cancel)
            {
                social.Logout(type);
                return true;
            }

            // MergeLocal moves the SNS credential onto the current account with Relink_All, using
            // the current access token. A failed link only logs out, and the start button is shown
            // again either way.
            if (choice == EAccountLinkerChoice.MergeLocal)
            {
                if(type == SocialManager.SNSType.AppleSignIn) secret = GameApplication.Instance.GetSystem<SocialManager>().GetSecret(type);
                HttpStatusCode linkResult = await easyOnline.LinkCredential(credential,
                    secret, captain.AccessToken, EasyOnlineComponent.ELinkCredentialType.Relink_All);
                if (linkResult != HttpStatusCode.OK)
                {
                    social.Logout(type);
                }
                World.GetGlobalComponent<EventManager>().OnReshowStartButton?.Invoke();
                return true;
            }

            // MergeRemote first authorizes as the remote account. It then relinks the local
            // anonymous credential onto that account with Relink_All, so the device joins the
            // remote profile.
            if (choice == EAccountLinkerChoice.MergeRemote)
            {
                // The start button is shown again only inside the posted restart below; the early
                // failure returns do not show it.
                World.GetGlobalComponent<EventManager>().OnHideStartButton?.Invoke(true);

                if(type == SocialManager.SNSType.AppleSignIn) secret = GameApplication.Instance.GetSystem<SocialManager>().GetSecret(type);
                var remoteToken = await easyOnline.Authorize(credential, secret, easyOnline.Scope);
                if (remoteToken.statusCode != HttpStatusCode.OK)
                {
                    social.Logout(type);
                    return true;
                }
                
                var practiceResult = await easyOnline.LinkCredential(captain.AnonymousCredential, captain.AnonymousPassword, remoteToken.token, EasyOnlineComponent.ELinkCredentialType.Relink_All);
                if (practiceResult != HttpStatusCode.OK)
                {
                    social.Logout(type);
                    return true;
                }

                // Local progress is deleted and the session disconnected before the restart is
                // posted, so the ProfileReload restart runs without local progress.
                GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().DeleteProgress();
                easyOnline.Disconnect();
                
                // Queues the restart events on the world's context, so they run later there rather
                // than inside this async continuation; the state argument is not used by the
                // lambda.
                World.Context.Post(x =>
                {
                    GameRestartEventArgs args = new GameRestartEventArgs {RestartCause = EventManager.GameRestartCause.ProfileReload};
                    World.GetGlobalComponent<EventManager>().OnGameRestart?.Invoke(args);
                    World.GetGlobalComponent<EventManager>().OnHideStartButton?.Invoke(false);
                }, this);
                return true;
            }

            // Any other choice, such as SwitchRemote, returns without action.
            return true;
        }

        /// <summary>
        /// Works like the MergeRemote branch but relinks the anonymous credential with Relink
        /// instead of Relink_All, and also logs out the other SNS logins. Choices other than Cancel
        /// and SwitchRemote do nothing.
        /// </summary>
        private async Task<bool> SwitchAccount(SocialManager.SNSType type, SnsInfo info, string credential, string secret,
            EAccountLinkerChoice choice)
        {
            var social = GameApplication.Instance.GetSystem<SocialManager>();
            var captain = GameApplication.Instance.GetSystem<CaptainPlanet>();
            EasyOnlineComponent easyOnline = GetComponent<EasyOnlineComponent>();
            if (choice == EAccountLinkerChoice.Cancel)
            {
                social.Logout(type);
                return true;
            }

            if (choice == EAccountLinkerChoice.SwitchRemote)
            {
                World.GetGlobalComponent<EventManager>().OnHideStartButton?.Invoke(true);

                if(type == SocialManager.SNSType.AppleSignIn) secret = GameApplication.Instance.GetSystem<SocialManager>().GetSecret(type);
                var remoteToken = await easyOnline.Authorize(credential, secret, easyOnline.Scope);
                if (remoteToken.statusCode != HttpStatusCode.OK)
                {
                    social.Logout(type);
                    return true;
                }
                
                var practiceResult = await easyOnline.LinkCredential(captain.AnonymousCredential, captain.AnonymousPassword, remoteToken.token, EasyOnlineComponent.ELinkCredentialType.Relink);
                if (practiceResult != HttpStatusCode.OK)
                {
                    social.Logout(type);
                    return true;
                }

                GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().DeleteProgress();
                // Keeps the SNS just used logged in and logs out every other one before the
                // restart.
                LogoutEverything(type);
                easyOnline.Disconnect();
                
                World.Context.Post(x =>
                {
                    GameRestartEventArgs args = new GameRestartEventArgs {RestartCause = EventManager.GameRestartCause.ProfileReload};
                    World.GetGlobalComponent<EventManager>().OnGameRestart?.Invoke(args);
                    World.GetGlobalComponent<EventManager>().OnHideStartButton?.Invoke(false);
                }, this);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Goes through every SNSType value except Unsupported and the given type, and logs out
        /// those that SocialManager reports as logged in.
        /// </summary>
        private void LogoutEverything(SocialManager.SNSType type)
        {
            var social = GameApplication.Instance.GetSystem<SocialManager>();
            foreach (SocialManager.SNSType loginType in Enum.GetValues(typeof(SocialManager.SNSType)))
            {
                if (loginType == SocialManager.SNSType.Unsupported)
                {
                    continue; // not handled here
                }

                if (loginType == type)
                {
                    continue;
                }
                
                if (social.IsLoginSNS(loginType))
                {
                    social.Logout(loginType);
                }
            }
        }
        
        /// <summary>
        /// Returns true if any remote credential, other than those starting with "anonymous", has a
        /// type prefix this account already knows. An empty list gives false.
        /// </summary>
        private bool HasKnownCredentialType(EasyOnlineComponent easyOnline, SnsInfo info)
        {
            foreach (var credential in info.credentials)
            {
                if (credential.StartsWith("anonymous"))
                {
                    continue; // don't care about anonymous
                }

                if (IsKnownSNSType(easyOnline, credential))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the text before the first ':' as the type and checks it as a prefix against each
        /// known credential. For example, "google:123" gives "google", which matches a known
        /// "google:456". With no known credentials, the result is false unless the separator is
        /// missing.
        /// </summary>
        private bool IsKnownSNSType(EasyOnlineComponent easyOnline, string credential)
        {
            int indexOfSeparator = credential.IndexOf(':');
            if (indexOfSeparator == -1)
            {
                return true; // no separator: treated as known
            }
            string credentialType = credential.Substring(0, indexOfSeparator);
            foreach (var knownCredential in easyOnline.KnownCredentials)
            {
                if (knownCredential.StartsWith(credentialType))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

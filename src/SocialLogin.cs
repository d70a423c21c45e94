/*
 * Handles Google Play sign-in and ties the signed-in account to the game's user on the backend.
 * Start activates the platform and launches two coroutines: one signs in again if stored data says
 * the user was bound before, and the other polls every second and sends auth data once the menu,
 * backend and sign-in are ready. Server replies arrive in OnMessageReceived, which marks the
 * binding, asks the player through a popup to settle a conflict, or resets to a new user id. The
 * state and bindState cells expose progress, while authDecision and discrepancyMessage hold the
 * conflict details until the resolved reply arrives.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Assets.Scripts.Network;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.Popups;
using ZergRush;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialLogin : MonoBehaviour
{
	public static SocialLogin instance;
	/// <summary>
	/// Social id last sent to the backend; WatchUserLoggedIn compares against it so an already
	/// bound id is not sent again.
	/// </summary>
	private string lastUserId;

    private MessageAuthDiscrepancy discrepancyMessage;

    public Cell<SocialState> state = new Cell<SocialState>(SocialState.Loading);
    public Cell<SocialBindState> bindState = new Cell<SocialBindState>(SocialBindState.Unknown);

    /// <summary>
    /// Popup choice kept until the AuthDiscrepancyResolved reply picks its branch; cleared to
    /// Unknown before each new auth send.
    /// </summary>
    private AuthResolveDecisionType authDecision = AuthResolveDecisionType.Unknown;

    public string userId => Social.localUser.id;

    void Start()
    {
        instance = this;
        MessageManager.Instance.MessageReceived += OnMessageReceived;
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
        Debug.Log("Social Authenticated status: " + Social.localUser.authenticated);

        // No sign-in prompt is shown here; Authenticate runs later only through
        // AuthBindedUserIfRequired or an outside call.
        if (!Social.localUser.authenticated)
        {
            state.value = SocialState.Unavailable;
        }
        else
            Authenticate();
        lastUserId = null;

        StartCoroutine(WatchUserLoggedIn());
        StartCoroutine(AuthBindedUserIfRequired());
    }

    /// <summary>
    /// Waits for persisted data to load, then, only if the user was bound earlier, checks every
    /// half second until the app is in the menu before signing in.
    /// </summary>
    IEnumerator AuthBindedUserIfRequired()
    {
        while (ClientPersistentStorage.data == null)
            yield return null;

        if (!ClientPersistentStorage.data.userWasBindedToGameCenter)
            yield break;

        while (!GameCore.IsAppInitializedAndInMenu())
            yield return new WaitForSeconds(0.5f);
        Authenticate();
    }

    IEnumerator WatchUserLoggedIn()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (!GameCore.IsAppInitializedAndInMenu())
                continue;
            var network = MessageManager.Instance.network;
            if (network == null)
                continue;
            if (!network.IsBackendConnectionActive())
                continue;
            if (state.value != SocialState.LoggedIn)
                continue;
            if (bindState.value == SocialBindState.Loading)
                continue;
            // Skips only when the id is unchanged and already Binded, so a new id or a reset
            // bindState triggers another send while still LoggedIn.
            if (userId == lastUserId && bindState.value == SocialBindState.Binded)
                continue;
            lastUserId = userId;
            
            // Setting Loading first makes later ticks skip until a server reply moves bindState
            // on.
            bindState.value = SocialBindState.Loading;
            authDecision = AuthResolveDecisionType.Unknown;
            discrepancyMessage = null;

            LoginType platform = LoginType.GooglePlay;

            MessageManager.Instance.SendAuthData(new MessageAuthData(null, platform, userId));
        }
    }

    public void Authenticate()
    {
        if (state.value == SocialState.LoggedIn)
        {
            Debug.Log("Social User is already authenticated");
            return;
        }

        // When the platform already reports a signed-in user, state is set without calling the
        // platform and without saving the bind flag.
        if (Social.localUser.authenticated)
        {
            state.value = SocialState.LoggedIn;
            return;
        }

        state.value = SocialState.Loading;

        // On success state becomes LoggedIn and the bind flag is saved true; on failure
        // Unavailable and false, so a later AuthBindedUserIfRequired run skips sign-in.
        Social.localUser.Authenticate(success =>
        {
            Debug.LogFormat("Social authentication result: {0}", success);
            if (success)
            {
                Debug.Log("Authentication successful");
                string userInfo = $"Username: {Social.localUser.userName}" +
                    $"\nUser ID: {Social.localUser.id}" +
                    $"\nIsUnderage: {Social.localUser.underage}";
                Debug.Log(userInfo);
                state.value = SocialState.LoggedIn;
                SaveBindState(true);
            }
            else
            {
                state.value = SocialState.Unavailable;
                SaveBindState(false);
            }
        });
    }

    /// <summary>
    /// Marks the user signed out with unknown binding and reruns the bound-user check;
    /// WatchUserLoggedIn keeps polling and resends once state is LoggedIn again.
    /// </summary>
    public void Restart()
    {
        state.value = SocialState.Unavailable;
        bindState.value = SocialBindState.Unknown;
        StartCoroutine(AuthBindedUserIfRequired());
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs args)
    {
        switch (args.MessageType)
        {
            case ReceivedMessageTypeEnum.AuthDiscrepancy:
                if (!(args.Message is MessageAuthDiscrepancy))
                {
                    Debug.LogError("wrong message type");
                    return;
                }
                discrepancyMessage = (MessageAuthDiscrepancy) args.Message;

                Debug.Log("old guid: " + discrepancyMessage.guid + " current guid: " + GameCore.Instance.UserStorage.UserId);
                // A null guid is taken as no conflict and the account is bound to the current user
                // at once; otherwise the player must choose in a popup.
                if (discrepancyMessage.guid != null)
                    StartCoroutine(AskResolveAuth(discrepancyMessage));
                else
                {
                    Debug.Log("GC suncronized with current user id");
                    bindState.value = SocialBindState.Binded;
                    SaveBindState(true);
                }
                break;

            case ReceivedMessageTypeEnum.AuthResetAuth:
                var message = (MessageAuthReset)args.Message;
                bindState.value = SocialBindState.Unknown;
                // A fresh random Guid becomes the new user id after the reset.
                StartCoroutine(ResetUser(Guid.NewGuid(), message.cause));
                break;

            case ReceivedMessageTypeEnum.AuthDiscrepancyResolved:
                Debug.Log("Auth resolved received, decision was: " + authDecision);
                // Taking the account's user reloads the guid from the stored discrepancyMessage,
                // so it relies on the earlier AuthDiscrepancy having set that field.
                if (authDecision == AuthResolveDecisionType.TakeUserFromGcAuth)
                {
                    bindState.value = SocialBindState.Binded;
                    SaveBindState(true);
                    GameCore.Instance.ReloadUserWithUID(discrepancyMessage.guid.Value, false);
                }
                else if (authDecision == AuthResolveDecisionType.UpdateGcAccWithCurrentUser)
                {
                    bindState.value = SocialBindState.Binded;
                    SaveBindState(true);
                }
                else if (authDecision == AuthResolveDecisionType.Cancel)
                {
                    bindState.value = SocialBindState.Unknown;
                    state.value = SocialState.Unavailable;
                    SaveBindState(false);
                }
                else
                {
                    Debug.LogError("AuthDiscrepancyResolved received with inconsistent state");
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Assumes ClientPersistentStorage.data has already loaded; it is written directly.
    /// </summary>
    private void SaveBindState(bool binded)
    {
        ClientPersistentStorage.data.userWasBindedToGameCenter = binded;
    }

    IEnumerator ResetUser(Guid userId, ResetAuthCauseType cause)
    {
        SaveBindState(false);

        // Maps the server's cause to a disconnect message; causes not listed keep
        // AuthReset_Unknown.
        MessageConsts message = MessageConsts.AuthReset_Unknown;
        switch (cause)
        {
            case ResetAuthCauseType.ThisUserIdIsBindedToAnotherGcAccount:
                message = MessageConsts.AuthReset_AnotherGCAcc;
                break;

            case ResetAuthCauseType.ThisUseridIsInactive:
                message = MessageConsts.AuthReset_InactiveUserId;
                break;
        }

        bindState.value = SocialBindState.Unknown;
        // Tutorial progress is cleared and re-initialized before the new user id is stored and the
        // disconnect is shown with the chosen message.
        Tutor.SaveLastCompletedStepNumber(-1);
        Tutor.Initialize();
        GameCore.Instance.UserStorage.SetNewUserId(userId, true);
        GameCore.Instance.OnDisconnect(message);
        yield break;
    }

    IEnumerator AskResolveAuth(MessageAuthDiscrepancy message)
    {
        Debug.Log("Resolving auth conflict");
        var popup = GameCore.Instance.PopupManager.CreatePopup<PopupResolveAuth>(new PopupResolveAuthArgs(){message = message}, false);
        // Checks the popup once per frame until the player picks; the choice is saved for the
        // reply handler and then sent to the server as a byte.
        while (popup.decision.value == AuthResolveDecisionType.Unknown)
            yield return null;
        authDecision = popup.decision.value;
        MessageManager.Instance.SendAuthDiscrepancyResolve(new MessageAuthResolve(null, (byte) authDecision));
    }
}

/*
 * Shows loading progress while the client connects and waits for 19 required startup message
 * types. OnInit stores the callback and close flag, builds the required list, resets the slider
 * and starts WaitConnectionCoroutine on GameCore. Each MessageReceived event goes to
 * OnMessageReceived, which advances progress for required types. When the count reaches the list
 * size, the callback runs and the popup may close itself. The coroutine reports a disconnect if no
 * connection comes up or if messages stop arriving for 5 s.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Popups.Message;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using BrataVio;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.Loading
{
    public class PopupLoading : PopupBase
    {
        [UnityEngine.Header("UI")]
        [SerializeField]
        private Slider _slider;

        [SerializeField]
        private TextMeshProUGUI _textProgress;

        [SerializeField]
        private GameObject _finishSprite;

        private const string _progressString = "{0}%";
        private int _currentProgress;
        /// <summary>
        /// Percent added per counted message, 100 divided by the list size in integer math: 100 /
        /// 19 = 5, so the label reads 95% after all messages until completion sets it to 100.
        /// </summary>
        private int _progressStep;

        /// <summary>
        /// Number of required-type messages seen; a type that arrives twice is counted twice.
        /// </summary>
        private ushort _receivedMessages;
        private List<ReceivedMessageTypeEnum> _initMessages;
        private Action _callback;

        /// <summary>
        /// When true, the popup closes itself once loading completes.
        /// </summary>
        bool closeOnLoad;

        protected override void OnInit(PopupInitArgs args)
        {
            PopupLoadingInitArgs msgInitArgs = args as PopupLoadingInitArgs;

            if (msgInitArgs != null)
            {
                _callback = msgInitArgs.Callback;
                closeOnLoad = msgInitArgs.closeOnFinish;

                _initMessages = new List<ReceivedMessageTypeEnum>()
                {
                    ReceivedMessageTypeEnum.BackendUserData,
                    ReceivedMessageTypeEnum.IslandsData,
                    ReceivedMessageTypeEnum.CardData,
                    ReceivedMessageTypeEnum.CharactersData,
                    ReceivedMessageTypeEnum.UserCardData,
                    ReceivedMessageTypeEnum.UserDeckData,
                    ReceivedMessageTypeEnum.CardUpgradeData,
                    ReceivedMessageTypeEnum.ActiveExpeditionsData,
                    ReceivedMessageTypeEnum.AvailableLoyaltyTriesData,
                    ReceivedMessageTypeEnum.ExpeditionLineData,
                    ReceivedMessageTypeEnum.UserIslandsData,
                    ReceivedMessageTypeEnum.AvailableInternalProductData,
                    ReceivedMessageTypeEnum.AvailableExternalProductData,
                    ReceivedMessageTypeEnum.ProductsPresentationData,
                    ReceivedMessageTypeEnum.PreparedActionData,
                    ReceivedMessageTypeEnum.LoyaltyTryCost,
                    ReceivedMessageTypeEnum.ExpeditionLaunchesPerPeriod,
                    ReceivedMessageTypeEnum.CounterData,
                    ReceivedMessageTypeEnum.DailyTaskData
                };


                _receivedMessages = 0;

                InitUi();

                // Started on GameCore rather than on this popup, so the coroutine's lifetime
                // follows the GameCore object.
                GameCore.Instance.StartCoroutine(WaitConnectionCoroutine());
            }

            // Unsubscribed again in _EmitDisconnect and OnDestroy.
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// On a jailbroken device it only shows an exit message that quits the app. Otherwise it
        /// sets connection-status handling and makes one connection attempt per socket entry,
        /// waiting 5 s after each. Once connected, no further entries are tried, and a 5 s window
        /// with no new required message reports a disconnect. If no attempt connects, a disconnect
        /// is reported.
        /// </summary>
        IEnumerator WaitConnectionCoroutine()
        {
            if (Library.IsDeviceJailBroken())
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>
                (
                    new PopupMessageInitArgs
                    (
                        MessageConsts.JailBreakForbidden,
                        MessageConsts.Button_Exit,
                        () => Application.Quit()
                    )
                );
                yield break;
            }
            MessageManager.Instance.IsCurrentConnectionStatusHandling = true;
            foreach (var socket in Core.Options.Server.Sockets)
            {
                Connect();
                yield return new WaitForSeconds(5f);
                if (MessageManager.Instance.IsConnected)
                {
                    // Example: if 7 of 19 messages have arrived and the count is still 7 five
                    // seconds later, loading is treated as stalled.
                    while (_receivedMessages < _initMessages.Count)
                    {
                        var prev = _receivedMessages;
                        yield return new WaitForSeconds(5f);
                        if (prev == _receivedMessages)
                        {
                            _EmitDisconnect();
                            break;
                        }
                    }
                    yield break;
                }
            }

            _EmitDisconnect();
        }

        /// <summary>
        /// Unsubscribes first, so messages arriving after the reset no longer move the progress
        /// bar, then resets the network layer and raises Disconnected.
        /// </summary>
        private void _EmitDisconnect()
        {
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
            MessageManager.Instance.ResetNetworkManager();
            MessageManager.Instance.ConnectionStatusChanged(ConnectionStatusEnum.Disconnected);
        }

        protected override void SelfClose()
        {
        }

        /// <summary>
        /// The first time it calls Init; later it calls RestoreConnection, except while the
        /// tutorial is active, where loading is completed locally by CompleteWithDelay.
        /// </summary>
        void Connect()
        {
            if (MessageManager.Instance.IsInitialized)
            {
                if (Tutor.Tutor.isTutorActive)
                {
                    StartCoroutine(CompleteWithDelay());
                }
                else
                {
                    MessageManager.Instance.RestoreConnection();
                }
            }
            else
            {
                MessageManager.Instance.Init();
            }
        }

        /// <summary>
        /// Waits until the end of the frame, marks every required message as received, then passes
        /// null args so only the completion branch of OnMessageReceived runs.
        /// </summary>
        IEnumerator CompleteWithDelay()
        {
            yield return new WaitForEndOfFrame();
            _receivedMessages = (ushort)_initMessages.Count;
            OnMessageReceived(this, null);
        }

        /// <summary>
        /// The slider counts messages from 0 to 19, while the label counts percent in _progressStep
        /// steps.
        /// </summary>
        private void InitUi()
        {
            _slider.minValue = 0;
            _slider.maxValue = _initMessages.Count;
            _progressStep = 100 / _initMessages.Count;
            _slider.value = 0;
            _currentProgress = 0;

            _finishSprite.SetActive(false);
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // An inactive backend user gets an exit message, and this event is not counted.
            if (e != null && e.MessageType == ReceivedMessageTypeEnum.BackendUserNotActive)
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>
                (
                    new PopupMessageInitArgs
                    (
                        MessageConsts.UserNotActive,
                        MessageConsts.Button_Exit,
                        () => Application.Quit()
                    )
                );
                return;
            }

            if (e != null && _initMessages.Contains(e.MessageType))
            {
                _receivedMessages++;

                _slider.value = _receivedMessages;

                _currentProgress += _progressStep;
                _textProgress.text = string.Format(_progressString, _currentProgress);
            }

            // Checked on every event, including the null one from CompleteWithDelay; completion
            // snaps the slider to max and the label to 100%, covering the rounding gap left by
            // _progressStep.
            if (_receivedMessages == _initMessages.Count)
            {
                Debug.Log("Initialization complete");

                _slider.value = _slider.maxValue;
                _currentProgress = 100;
                _finishSprite.SetActive(true);
                _textProgress.text = string.Format(_progressString, _currentProgress);

                Debug.Log("Loading game complete");

                if (_callback != null)
                {
                    _callback();
                }

                if (closeOnLoad)
                {
                    Close();
                }

                Debug.Log("Popup loading closed");
            }
        }

        /// <summary>
        /// Re-enables pinging and drops the handler when the popup object is destroyed, however
        /// loading ended.
        /// </summary>
        protected override void OnDestroy()
        {
            MessageManager.Instance.SetCanPing(true);
            MessageManager.Instance.MessageReceived -= OnMessageReceived;

            base.OnDestroy();
        }
    }
}

/*
 * Turns a framed network message into a typed Message object. ParseData takes the already-read
 * Header and the raw payload bytes, checks the header magic, loads the payload into a Queue<byte>
 * and dispatches on the opcode to one parse method per message type. Each parse method pulls
 * fields off that shared queue in exact wire order through the primitive readers at the bottom,
 * such as ParseUInt16 and ParseString. Some payloads carry JSON text, which is handed to
 * JSONObject and walked with the ParseJsonField overloads. The static _currentOpcode is set before
 * dispatch so that the length checks can name the message in their log lines. A bad magic value,
 * an unhandled opcode and any exception thrown while parsing all end as a logged error and a null
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.External;
using Assets.Scripts.System.Purchases.Products.Internal;
using Assets.Scripts.System.Purchases.Products.ProductParts;
using Assets.Scripts.System.Purchases.PurchasedProducts;
using Assets.Scripts.System.Rating;
using Assets.Scripts.System.RewardingSystem;
using GeneratedModel;
using Mathfp;
using UnityEngine;
using UnityEngine.Purchasing;
using FixedPoint = Mathfp.FixedPoint;
using Message = Assets.Scripts.Network.Messages.Message;
using Reward = Assets.Scripts.System.RewardingSystem.Reward;


namespace Assets.Scripts.Network
{
    public static class DataParser
    {


        /// <summary>
        /// Format string for missing-field errors: {0} takes the method name and {1} the field
        /// name, as ParseRewardJson uses it.
        /// </summary>
        public const string ErrorTemplateJsonHasNotField = 
            "Parsing error in method {0}: Json does not have field with name : {1}";

        /// <summary>
        /// Opcode of the message being parsed. ParseData writes it just before dispatch, and only
        /// the CheckLength overloads read it, to label their error logs. Being one static field, it
        /// holds whatever opcode was parsed last.
        /// </summary>
        private static OpcodeTypeEnum _currentOpcode;

        /// <summary>
        /// Entry point. It returns null in three cases: the magic does not match Header.MsgMagic,
        /// the opcode has no parser, or any parse step throws. Callers must treat null as a dropped
        /// message, not as a valid empty one.
        /// </summary>
        public static Message ParseData(Header header, byte[] data)
        {
            // Wrapping the payload in a queue lets every reader consume bytes by dequeueing, so
            // the read position is simply whatever is left in the queue. This line runs before the
            // try block, so a null payload throws ArgumentNullException out to the caller instead
            // of being logged.
            var dataQueue = new Queue<byte>(data);
            

            // now we want to parse message header
            if (header.Magic != Header.MsgMagic)
            {
                // A wrong magic means the bytes are not a message frame. Nothing is parsed, and
                // the opcode is not recorded.
                Debug.LogError("Incorrect magic: " + header.Magic);
                return null;
            }
            // Everything from the opcode switch down to the primitive readers runs inside this
            // try. A short payload makes BitConverter or Queue.Dequeue throw, and that arrives
            // here as a logged error with a stack trace and a null result instead of propagating
            // to the caller.
            try
            {
                // Recorded before parsing so that CheckLength can report which opcode ran out of
                // bytes.
                _currentOpcode = header.Opcode;
                return ParseMessageData(header, dataQueue);
            }
            catch (Exception e)
            {
                Debug.LogError("Message parsing exception: " + e.Message +" \n" + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Routes the payload to the parser for its opcode. No parser checks that the queue is
        /// empty afterwards, so any trailing bytes beyond what a message reads are ignored without
        /// a log.
        /// </summary>
        private static Message ParseMessageData(Header header, Queue<byte> dataQueue)
        {
            // Logs every received message at info level, with the opcode name, its numeric value
            // and the header length.
            Debug.Log("Received message. Opcode: " + header.Opcode + "("+(ushort)header.Opcode +")"+ Environment.NewLine + " Length: " + header.Length);

            // Payload-free messages get only the header: maintenance, version update, combat
            // cancel, user not active, combat not found, both ready, opponent disconnect and
            // reconnect, and pong. All other parsers also receive the queue.
            switch (header.Opcode)
            {
                case OpcodeTypeEnum.GatewayHandshakeGw2Fe:
                    return ParseMessageGatewayHandshake(header, dataQueue);
                case OpcodeTypeEnum.GatewayBackendDataGw2Fe:
                    return ParseMessageBackendData(header, dataQueue);
                case OpcodeTypeEnum.GatewayMaintenanceGw2Fe:
                    return ParseMessageGatewayMaintenance(header);
                case OpcodeTypeEnum.GatewayVersionUpdateRequiredGw2Fe:
                    return ParseMessageGatewayVersionUpdateRequired(header);
                case OpcodeTypeEnum.BackendHandshakeBe2Fe:
                    return ParseMessageBackendHandshake(header, dataQueue);
                case OpcodeTypeEnum.BackendUserDataBe2Fe:
                    return ParseMessageBackendUserData(header, dataQueue);
                case OpcodeTypeEnum.BackendCombatCancelFe2Be:
                    return ParseMessageBackendCombatCancel(header);
                case OpcodeTypeEnum.BackendUserNotActiveBe2Fe:
                    return ParseMessageBackendUserNotActive(header);
                case OpcodeTypeEnum.BackendCombatSearchingBe2Fe:
                    return ParseMessageBackendCombatSearching(header, dataQueue);
                case OpcodeTypeEnum.BackendCombatFoundBe2Fe:
                    return ParseMessageBackendCombatFound(header, dataQueue);
                case OpcodeTypeEnum.BackendIslandDataBe2Fe:
                    return ParseMessageBackendIslandData(header, dataQueue);
                case OpcodeTypeEnum.BackendCardDataBe2Fe:
                    return ParseMessageBackendCardData(header, dataQueue);
                case OpcodeTypeEnum.BackendCharacterDataBe2Fe:
                    return ParseMessageBackendCharacterData(header, dataQueue);
                case OpcodeTypeEnum.BackendCardRarityInDeckLimitBe2Fe:
                    return ParseMessageCardRarityInDeckLimit(header, dataQueue);
                case OpcodeTypeEnum.BackendUserCardDataBe2Fe:
                    return ParseMessageBackendUserCardData(header, dataQueue);
                case OpcodeTypeEnum.BackendDeckDataBe2Fe:
                    return ParseMessageBackendUserDeckData(header, dataQueue);
                case OpcodeTypeEnum.BackendCurrentLeaderBoardBe2Fe:
                    return ParseMessageBackendCurrentLeaderBoard(header, dataQueue);
                case OpcodeTypeEnum.BackendUserIslandsDataBe2Fe:
                    return ParseMessageUserIslandsData(header, dataQueue);
                case OpcodeTypeEnum.BackendPurchasableProductsDataBe2Fe:
                    return ParseMessageBackendPurchasableProductsData(header, dataQueue); 
                case OpcodeTypeEnum.BackendAvailableInternalProductDataBe2Fe:
                    return ParseMessageBackendAvailableInternalProductData(header, dataQueue);
                case OpcodeTypeEnum.BackendProductsPresentationDataBe2Fe:
                    return ParseMessageProductsPresentationData(header, dataQueue);
                case OpcodeTypeEnum.BackendPurchaseStartBe2Fe:
                    return ParseMessageBackendPurchaseStart(header, dataQueue);
                case OpcodeTypeEnum.BackendPurchaseDoneBe2Fe:
                    return ParseMessageBackendPurchaseDone(header, dataQueue);
                case OpcodeTypeEnum.BackendInternalProductFetchedBe2Fe:
                    return ParseMessageBackendInternalProductFetched(header, dataQueue);
                case OpcodeTypeEnum.BackendUpdateUserNameBe2Fe:
                    return ParseMessageBackendUpdateUserName(header, dataQueue);
                case OpcodeTypeEnum.BackendUpdateDeckBe2Fe:
                    return ParseMessageBackendUpdateDeckRequest(header, dataQueue);
                case OpcodeTypeEnum.BackendSetActiveDeckBe2Fe:
                    return ParseMessageBackendSetActiveDeck(header, dataQueue);
                case OpcodeTypeEnum.BackendUserProfileBe2Fe:
                    return ParseMessageBackendUserProfile(header, dataQueue);
                case OpcodeTypeEnum.BackendCardUpgradeDataBe2Fe:
                    return ParseMessageBackendCardUpgradeData(header, dataQueue);
                case OpcodeTypeEnum.BackendCardUpgradedBe2Fe:
                    return ParseMessageBackendCardUpgraded(header, dataQueue);
                case OpcodeTypeEnum.BackendPreparedActionDataBe2Fe:
                    return ParseMessageBackendPreparedActionData(header, dataQueue);
                case OpcodeTypeEnum.BackendFinalizePreparedActionBe2Fe:
                    return ParseMessageFinalizePreparedAction(header, dataQueue);
                case OpcodeTypeEnum.BackendActiveExpeditionsDataBe2Fe:
                    return ParseMessageBackendFactoryActiveProcessesDataBe2Fe(header, dataQueue);
                case OpcodeTypeEnum.BackendPickExpeditionRewardBe2Fe:
                    return ParseMessageBackendPickExpeditionReward(header, dataQueue);
                case OpcodeTypeEnum.BackendExpeditionLaunchedBe2Fe:
                    return ParseMessageBackendExpeditionLaunched(header, dataQueue);
                case OpcodeTypeEnum.BackendExpeditionLaunchFailedBe2Fe:
                    return ParseMessageBackendExpeditionLaunchFailed(header, dataQueue);
                case OpcodeTypeEnum.BackendExpeditionLinesDataBe2Fe:
                    return ParseMessageBackendExpetitionLinesDataBe2Fe(header, dataQueue);
                case OpcodeTypeEnum.BackendFactoryLaunchesPerPeriodBe2Fe:
                    return ParseMessageBackendFactoryLaunchesPerPeriodBe2Fe(header, dataQueue);
                case OpcodeTypeEnum.BackendLoyaltyTryCostBe2Fe:
                    return ParseMessageBackendLoyaltyTryCost (header, dataQueue);
                case OpcodeTypeEnum.BackendAvailableLoyaltyTriesDataBe2Fe:
                    return ParseMessageBackendAvailableLoyaltyTriesData (header, dataQueue);
                case OpcodeTypeEnum.BackendPickLoyaltyItemFailedBe2Fe:
                    return ParseMessageBackendPickLoyaltyItemFailed (header, dataQueue);
                case OpcodeTypeEnum.BackendPickLoyaltyItemSucceededBe2Fe:
                    return ParseMessageBackendPickLoyaltyItemSucceeded (header, dataQueue);
                case OpcodeTypeEnum.BackendPremiumBonusDataBe2Fe:
                    return ParseMessageBackendPremiumBonusData (header, dataQueue);
                case OpcodeTypeEnum.BackendConsumeAvailablePremiumBonusBe2Fe:
                    return ParseMessageBackendConsumeAvailablePremiumBonus (header, dataQueue);
                case OpcodeTypeEnum.BackendUpdatePushNotificationTokenBe2Fe:
                    // This parser lacks the Parse prefix used by its neighbours but works the same
                    // way, reading a single result byte.
                    return BackendUpdatePushNotificationToken(header, dataQueue);
                case OpcodeTypeEnum.BackendDisconnectBe2Fe:
                    return ParseBackendDisconnect(header, dataQueue);
                case OpcodeTypeEnum.BackendFinishFactoryProcessBe2Fe:
                    return ParseMessageFinishFactoryProcess(header, dataQueue);
                case OpcodeTypeEnum.BackendGCAuthDiscrepancyResolvedBe2Fe:
                    return ParseMessageAuthDiscResolve(header, dataQueue);
                case OpcodeTypeEnum.BackendGCAuthDiscrepancyBe2Fe:
                    return ParseMessageAuthDisc(header, dataQueue);
                case OpcodeTypeEnum.BackendGCAuthResetBe2Fe:
                    return ParseMessageAuthReset(header, dataQueue);
                case OpcodeTypeEnum.BattleHandshakeBa2Fe:
                    return ParseMessageBattleHandshake(header, dataQueue);
                case OpcodeTypeEnum.BattleCombatPrepareBa2Fe:
                    return ParseMessageBattleCombatPrepare(header, dataQueue);
                case OpcodeTypeEnum.BattleCombatRestoreBa2Fe:
                    return ParseMessageBattleCombatRestore(header, dataQueue);
                case OpcodeTypeEnum.BattleCombatNotFoundBa2Fe:
                    return ParseMessageBattleCombatNotFound(header);
                case OpcodeTypeEnum.BattleCombatStartBa2Fe:
                    return ParseMessageBattleCombatStart(header, dataQueue);
                case OpcodeTypeEnum.BattleDropCardEventBa2Fe:
                    return ParseMessageBattleDropCardEvent(header, dataQueue);
                case OpcodeTypeEnum.BattleCombatEndedBa2Fe:
                    return ParseMessageBattleCombatEnded(header, dataQueue);
                case OpcodeTypeEnum.BattleBothPlayersReadyForFightBa2Fe:
                    return ParseMessageBattleBothPlayersReadyForFight(header);
                case OpcodeTypeEnum.BattleOpponentDisconnectedBa2Fe:
                    return ParseMessageBattleOpponentDisconnected(header);
                case OpcodeTypeEnum.BattleOpponentReconnectedBa2Fe:
                    return ParseMessageBattleOpponentReconnected(header);
                case OpcodeTypeEnum.BattleShowSmileBa2Fe:
                    return ParseMessageBattleShowSmileRequest(header, dataQueue);
                case OpcodeTypeEnum.SharedPongAny2Fe:
                    return ParseMessageSharedPong(header);
                default:
                    break;
            }

            // Reached only by opcodes with no case above. The message is dropped with an error log
            // and null is returned.
            Debug.LogError("Unknown opcode: " + header.Opcode);
            return null;
        }

        /// <summary>
        /// The handshake layout is a UInt16 byte count followed by that many UTF-8 bytes of text.
        /// </summary>
        private static MessageGatewayHandshake ParseMessageGatewayHandshake(Header header, Queue<byte> dataQueue)
        {
            var stringLength = ParseUInt16(ref dataQueue);
            var message = ParseString(stringLength, ref dataQueue);

            return new MessageGatewayHandshake(header, message);
        }

        private static MessageGatewayBackendData ParseMessageBackendData(Header header, Queue<byte> dataQueue)
        {

            // Layout is a UInt16 length, the address text of that many bytes, then a UInt16 port.
            // On a little-endian platform the port bytes 0x90 0x1F give 0x1F90, which is 8080.
            var stringLength = ParseUInt16(ref dataQueue);
            var ipAddress = ParseString(stringLength, ref dataQueue);
            var port = ParseUInt16(ref dataQueue);

            return new MessageGatewayBackendData(header, ipAddress, port);
        }

        /// <summary>
        /// Maintenance and version-update notices have no payload. Any bytes in the queue are left
        /// unread.
        /// </summary>
        private static MessageGatewayMaintenance ParseMessageGatewayMaintenance(Header header)
        {
            return new MessageGatewayMaintenance(header);
        }

        private static MessageGatewayVersionUpgradeRequired ParseMessageGatewayVersionUpdateRequired(Header header)
        {
            return new MessageGatewayVersionUpgradeRequired(header);
        }

        /// <summary>
        /// Same two-field layout as the gateway handshake: a length-prefixed UTF-8 string.
        /// </summary>
        private static MessageBackendHandshake ParseMessageBackendHandshake(Header header, Queue<byte> dataQueue)
        {
            var stringLength = ParseUInt16(ref dataQueue);
            var message = ParseString(stringLength, ref dataQueue);

            return new MessageBackendHandshake(header, message);
        }
        
        /// <summary>
        /// The disconnect parser ignores the queue, and the message is built from the header alone.
        /// </summary>
        private static MessageBackendDisconnect ParseBackendDisconnect(Header header, Queue<byte> dataQueue)
        {
            return new MessageBackendDisconnect(header);
        }

        private static MessageBackendUserNotActive ParseMessageBackendUserNotActive(Header header)
        {
            return new MessageBackendUserNotActive(header);
        }

        private static MessageFinishFactoryProcessFinished ParseMessageFinishFactoryProcess(
            Header header,
            Queue<byte> dataQueue)
        {
            // Reads two UInt16 fields and one byte, five bytes in all, and widens each to int for
            // the message constructor.
            var expeditionWithinDayId = (int)ParseUInt16(ref dataQueue);
            var leagueId = (int)ParseUInt16(ref dataQueue);
            var rewardId = (int)ParseByte(ref dataQueue);
            return new MessageFinishFactoryProcessFinished(header, expeditionWithinDayId, leagueId, rewardId);
        }

        private static MessageAuthDiscrepancy ParseMessageAuthDisc(
            Header header,
            Queue<byte> dataQueue)
        {
            // A zero length means no Guid was sent, and the field stays null. Any other length is
            // read as raw bytes and passed to the Guid constructor, which accepts exactly 16
            // bytes. Any other length throws, and ParseData turns the whole message into null.
            var gcPlayerIdLength = ParseUInt16(ref dataQueue);
            Guid? gcPlayerId = null;
            if (gcPlayerIdLength != 0)
            {
                var gcPlayerIdBinary = ParseByteArray(gcPlayerIdLength, ref dataQueue);
                gcPlayerId = new Guid(gcPlayerIdBinary);
            }

            // The discrepancy type arrives as length-prefixed UTF-8 text.
            var discTypeLength = ParseUInt16(ref dataQueue);
            var discType = ParseString(discTypeLength, ref dataQueue);

            // lastLogoutTime is read as two unsigned bytes, so it can only hold 0 to 65535.
            var lastLogoutTime = ParseUInt16(ref dataQueue);
            

            return new MessageAuthDiscrepancy(header, gcPlayerId, discType, lastLogoutTime);
        }
        
        private static MessageAuthDiscrepancyResolved ParseMessageAuthDiscResolve(
            Header header,
            Queue<byte> dataQueue)
        {
            // Header-only; the queue argument is not read.
            return new MessageAuthDiscrepancyResolved(header);
        }
        
        private static MessageAuthReset ParseMessageAuthReset(
            Header header,
            Queue<byte> dataQueue)
        {
            // The reason byte is cast straight to ResetAuthCauseType without checking that the
            // value is defined, so unknown bytes pass through as undeclared enum values.
            var resetReason = (ResetAuthCauseType)ParseByte(ref dataQueue);
            return new MessageAuthReset(header, resetReason);
        }

        private static MessageBackendCombatSearching ParseMessageBackendCombatSearching(Header header, Queue<byte> dataQueue)
        {
            // A single UInt32 follows the header.
            var time = ParseUInt32(ref dataQueue);
            return new MessageBackendCombatSearching(header, time);
        }

        /// <summary>
        /// Wire layout: Int32 state, a 16-byte combat Guid, an IP address string, UInt16 port, an
        /// enemy name string, UInt32 island, and a UInt16 count followed by that many UInt32 card ids.
        /// </summary>
        private static MessageBackendCombatFound ParseMessageBackendCombatFound(Header header, Queue<byte> dataQueue)
        {
            var state = (MessageBackendCombatFound.State) ParseInt32(ref dataQueue);
            // The Guid takes exactly 16 bytes here. If fewer remain, ParseByteArray returns a
            // shorter array and the Guid constructor throws.
            var combatId = new Guid(ParseByteArray(16, ref dataQueue));
            var ipAddressLength = ParseUInt16(ref dataQueue);
            var ipAddress = ParseString(ipAddressLength, ref dataQueue);
            var port = ParseUInt16(ref dataQueue);

            var enemyNameLength = ParseUInt16(ref dataQueue);
            var enemyName = ParseString(enemyNameLength, ref dataQueue);

            var islandId = (IslandIdEnum)ParseUInt32(ref dataQueue);
            var cardsCount = ParseUInt16(ref dataQueue);
            // The array is sized from the count before any id is read. A count of 0 gives an empty
            // array, and the loop reads nothing. Ids are cast to CardIdEnum without the IsDefined
            // check that the deck and character parsers apply.
            var cards = new CardIdEnum[cardsCount];
            for (uint i = 0; i < cardsCount; ++i)
            {
                cards[i] = (CardIdEnum)ParseUInt32(ref dataQueue);
            }
            return new MessageBackendCombatFound(
                header,
                state,
                combatId,
                ipAddress,
                port,
                enemyName,
                islandId,
                cards
                );
        }

        /// <summary>
        /// Same layout as the combat-found message without its leading Int32 state. It reads a
        /// Guid, an address string, a port, an enemy name, an island id and a UInt16-counted list
        /// of UInt32 card ids.
        /// </summary>
        private static Message ParseMessageBackendActiveCombat(Header header, Queue<byte> dataQueue)
        {
            var combatId = new Guid(ParseByteArray(16, ref dataQueue));
            var ipAddressLength = ParseUInt16(ref dataQueue);
            var ipAddress = ParseString(ipAddressLength, ref dataQueue);
            var port = ParseUInt16(ref dataQueue);
            var enemyNameLength = ParseUInt16(ref dataQueue);
            var enemyName = ParseString(enemyNameLength, ref dataQueue);

            var islandId = (IslandIdEnum)ParseUInt32(ref dataQueue);
            var cardsCount = ParseUInt16(ref dataQueue);
            var cards = new CardIdEnum[cardsCount];
            for (uint i = 0; i < cardsCount; ++i)
            {
                cards[i] = (CardIdEnum)ParseUInt32(ref dataQueue);
            }
            return new MessageBackendActiveCombat(
                header,
                combatId,
                ipAddress,
                port,
                enemyName,
                islandId,
                cards);
        }

        private static MessageBackendUpdateDeck ParseMessageBackendUpdateDeckRequest(Header header, Queue<byte> dataQueue)
        {
            // Five bytes: a deck id byte, then a UInt32 card id that is kept raw, not cast to
            // CardIdEnum.
            var deckId = ParseByte(ref dataQueue);
            var cardId = ParseUInt32(ref dataQueue);
            return new MessageBackendUpdateDeck(header, deckId, cardId);
        }

        private static MessageBackendCardUpgradeData ParseMessageBackendCardUpgradeData(Header header, Queue<byte> dataQueue)
        {
            var length = ParseUInt16(ref dataQueue);
            var json = ParseString(length, ref dataQueue);
            // The JSON text is parsed here with four constructor arguments, unlike the
            // single-argument form used for the other JSON payloads in this class.
            var data = new JSONObject(json, -2, false, false);
            return new MessageBackendCardUpgradeData(header, data);
        }

        private static MessageBackendCardUpgraded ParseMessageBackendCardUpgraded(
            Header header,
            Queue<byte> dataQueue)
        {
            // A UInt32 card id, then one byte for the new level.
            var cardId = ParseUInt32(ref dataQueue);
            var newLevel = ParseByte(ref dataQueue);
            return new MessageBackendCardUpgraded(header, (CardIdEnum)cardId, newLevel);
        }

         private static MessageBackendPreparedActionData ParseMessageBackendPreparedActionData(
             Header header,
            Queue<byte> dataQueue)
        {
            // The JSON is passed on as raw text. No JSONObject is built at parse time, so
            // malformed JSON is not detected by this parser.
            var length = ParseUInt16(ref dataQueue);
            var json = ParseString(length, ref dataQueue);
            return new MessageBackendPreparedActionData(header, json);
        }

        private static MessageBackendActiveExpeditionsData ParseMessageBackendFactoryActiveProcessesDataBe2Fe(
            Header header,
            Queue<byte> dataQueue)
        {
            var message = new MessageBackendActiveExpeditionsData(header);
            // A UInt16 count is followed by that many expedition records. They must be read
            // strictly in sequence, because each record's length depends on its embedded JSON
            // string.
            var exp_len = ParseUInt16(ref dataQueue);
            for (int i = 0; i < exp_len; i++)
            {
                message.AddExpeditionData(ParseExpeditionData(dataQueue));
            }
            return message;
        }

        /// <summary>
        /// Reads one expedition record: UInt16 internal id, UInt32 line id, UInt32 finishes-in,
        /// length-prefixed rewards JSON, UInt32 raw premium cost and UInt16 league. Every record
        /// built here is marked launched and not finished.
        /// </summary>
        private static ActiveExpeditionData ParseExpeditionData(Queue<byte> dataQueue)
        {
            var result = new ActiveExpeditionData();

            result.InternalId = ParseUInt16(ref dataQueue);
            result.LineId = ParseUInt32(ref dataQueue);
            // ReceivedTimeStamp is not on the wire. It is the local time when this record was
            // decoded, so FinishesIn is measured from that moment.
            result.ReceivedTimeStamp = Helper.GetTimeStampInSeconds();
            result.FinishesIn = ParseUInt32(ref dataQueue);
            var strlen = ParseUInt16(ref dataQueue);
            // Rewards and the optional multiplier both live in this one JSON object.
            JSONObject json = new JSONObject(ParseString(strlen, ref dataQueue));

            result.Rewards = ParseExpeditionRewardsJson(json);
            // A missing multiplier defaults to 1. A present one is the JSON number truncated
            // toward zero, so 2.9 gives 2.
            if (json.HasField("multiplier"))
            {
                result.Multiplier = (int) json["multiplier"].n;
            }
            else
            {
                result.Multiplier = 1;
            }
            // The UInt32 is cast to int and handed to FixedPoint.FromRaw, so it is taken as the
            // raw fixed-point representation, not a whole number of premium units.
            result.PremiumCost = FixedPoint.FromRaw((int)ParseUInt32(ref dataQueue));

            result.League = ParseUInt16(ref dataQueue);
            // Both the active-expeditions list and the launched notice use this reader, so both
            // get these fixed flags.
            result.Launched = true;
            result.Finished = false;
            return result;
        }
        
        /// <summary>
        /// Builds the reward list from the JSON's data array. Null or JSON-null input, or a missing
        /// data field, logs an error and returns an empty list rather than null, so callers can
        /// iterate without a null check. The capacity of 20 only presizes the list.
        /// </summary>
        private static List<ExpeditionReward> ParseExpeditionRewardsJson(JSONObject rewardsJson)
        {
            var result = new List<ExpeditionReward>(20);
            if (rewardsJson != null && !rewardsJson.IsNull)
            {
                if (rewardsJson.HasField("data"))
                {
                    var rewardsArray = rewardsJson["data"].list;
                    for (var i = 0; i < rewardsArray.Count; i++)
                    {
                        byte rewardType = 0;
                        // A missing Type key leaves rewardType at 0 through the byte overload of
                        // ParseJsonField. That 0 is then matched like any wire value.
                        ParseJsonField(rewardsArray[i], ref rewardType, "Type");
                        var parsedRewardType = (ExpeditionRewardTypeEnum)rewardType;
                        switch (parsedRewardType)
                        {
                            case ExpeditionRewardTypeEnum.Card:
                                // For card rewards the id sits inside the nested Card object,
                                // while Count is read from the outer reward element.
                                JSONObject card = rewardsArray[i]["Card"];
                                var cardReward = new ExpeditionRewardCard();
                                var cardIdTemp = 0;
                                ParseJsonField(card, ref cardIdTemp,"Id");
                                cardReward.CardId = (CardIdEnum)cardIdTemp;
                                ParseJsonField(rewardsArray[i],ref cardReward.Count, "Count");

                                result.Add(cardReward);
                                break;
                            
                            case ExpeditionRewardTypeEnum.Coins:
                                var coinsReward = new ExpeditionRewardCoins();
                                ParseJsonField(rewardsArray[i],ref coinsReward.Count, "Count");
                                result.Add(coinsReward);
                                break;
                            
                            case ExpeditionRewardTypeEnum.Premium:
                                var premumReward = new ExpeditionRewardPremium();
                                ParseJsonField(rewardsArray[i],ref premumReward.Count, "Count");
                                result.Add(premumReward);
                                break;
                            
                            default:
                                // Unknown reward types are logged with their index and left out,
                                // so the result can be shorter than the JSON array.
                                Debug.LogError("Factory reward type is Unknown! Queue index: " + i);
                                break;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Factory reward JSON has not field 'data!'");
                }
            }
            else
            {
                Debug.LogError("Factory reward JSON is null!");
            }

            return result;
        }
        
       private static MessageBackendPickExpeditionReward ParseMessageBackendPickExpeditionReward(
            Header header,
            Queue<byte> dataQueue)
        {
            // A UInt16 expedition id, then a byte reward id: three bytes.
            var expeditionId = ParseUInt16(ref dataQueue);
            var rewardId = ParseByte(ref dataQueue);
            return new MessageBackendPickExpeditionReward(header, expeditionId, rewardId);
        }
        
        private static MessageBackendExpeditionLaunched ParseMessageBackendExpeditionLaunched(
            Header header,
            Queue<byte> dataQueue)
        {
             // Carries one full expedition record in the same layout as each entry of the
             // active-expeditions list.
             return new MessageBackendExpeditionLaunched(header, ParseExpeditionData(dataQueue));
        }

        private static MessageBackendExpeditionLaunchFailed ParseMessageBackendExpeditionLaunchFailed(
            Header header,
            Queue<byte> dataQueue)
        {
            // One reason byte, kept raw.
            var reason = ParseByte(ref dataQueue);
            return new MessageBackendExpeditionLaunchFailed(header, reason);
        }

        private static MessageBackendLoyaltyTryCost ParseMessageBackendLoyaltyTryCost(
            Header header,
            Queue<byte> dataQueue)
        {
            MessageBackendLoyaltyTryCost message = new MessageBackendLoyaltyTryCost(header);

            // Each of the counted entries is three UInt16 fields: try number, currency id and
            // cost, six bytes per entry.
            var tries_length = ParseUInt16(ref dataQueue);
            for(int i=0; i<tries_length; ++i)
            {
                var tryNumber = ParseUInt16(ref dataQueue);
                var currencyId = ParseUInt16(ref dataQueue);
                var cost = ParseUInt16(ref dataQueue);
                // The currency id is shifted by one before the cast. Wire 0 becomes
                // ResourceTypeEnum value 1, and wire 2 becomes value 3.
                message.AddTryCost(tryNumber, (ResourceTypeEnum)(currencyId + 1), cost);
            }

            return message;
        }

        private static MessageBackendAvailableLoyaltyTriesData ParseMessageBackendAvailableLoyaltyTriesData(
            Header header,
            Queue<byte> dataQueue)
        {
            // The current try is a UInt32 read before the count. Each reward entry is then a
            // UInt32 item, a length-prefixed reward JSON and a pick-status byte.
            var currentTry = ParseUInt32(ref dataQueue);
            var message = new MessageBackendAvailableLoyaltyTriesData(header, currentTry);


            var rewards_length = ParseUInt16(ref dataQueue);
            for (int i=0; i<rewards_length; ++i)
            {
                var rewardItem = ParseUInt32(ref dataQueue);
                var rewardJsonLength = ParseUInt16(ref dataQueue);
                var rewardJsonString = ParseString(rewardJsonLength, ref dataQueue);
                var reward = ParseRewardJson(rewardJsonString);
                // Only the exact byte 1 counts as picked; 0, 2 or any other value gives false.
                var pickStatus = ParseByte(ref dataQueue) == 1;

                message.AddLoyaltyReward(rewardItem, reward, pickStatus);
            }

            return message;
        }
        
        private static MessageBackendPickLoyaltyItemFailed ParseMessageBackendPickLoyaltyItemFailed(
            Header header,
            Queue<byte> dataQueue)
        {
            var reason = ParseByte(ref dataQueue);
            return new MessageBackendPickLoyaltyItemFailed(header, reason);
        }

        private static MessageBackendPickLoyaltyItemSucceeded ParseMessageBackendPickLoyaltyItemSucceeded(
            Header header,
            Queue<byte> dataQueue)
        {
            // A single UInt32 booster id.
            var boosterId = ParseUInt32(ref dataQueue);
            return new MessageBackendPickLoyaltyItemSucceeded(header, boosterId);
        }

        private static Reward ParseRewardJson(string jsonString)
        {
            // The string overload parses the text and defers to the JSONObject overload below.
            var json = new JSONObject(jsonString);
            return ParseRewardJson(json);
        }

        private static Reward ParseRewardJson(JSONObject json)
        {
            // Fills a Reward from a currency object (oil, coins, premium) and a cards array of
            // id/quantity pairs. A missing section only logs an error, and the other section is
            // still read. A Reward is returned in every case, so null or JSON-null input yields an
            // empty Reward plus an error log.
            var reward = new Reward();
            if (json != null && !json.IsNull)
            {
                if (json.HasField("currency"))
                {
                    var resources = json["currency"];
                    // These go through ParseJsonField, so a missing key inside currency logs a
                    // warning. Whether the target then keeps its value or becomes 0 depends on
                    // which overload matches its type.
                    ParseJsonField(resources, ref reward.ResourcesDelta.Oil, "oil");
                    ParseJsonField(resources, ref reward.ResourcesDelta.Coins, "coins");
                    ParseJsonField(resources, ref reward.ResourcesDelta.Premium, "premium");
                }
                else
                {
                    Debug.LogError(string.Format(
                        ErrorTemplateJsonHasNotField, 
                        "ParseRewardJson", 
                        "currency"));
                }
                if (json.HasField("cards"))
                {
                    List<JSONObject> cardsArray = json["cards"].list;
                    foreach (var card in cardsArray)
                    {
                        // Through the uint overload, a card entry missing id or quantity gets 0
                        // for that value instead of being skipped.
                        uint id = 0;
                        ParseJsonField(card, ref id, "id");
                        uint quantity = 0;
                        ParseJsonField(card, ref quantity, "quantity");
                        reward.AddRewardCard((CardIdEnum)id, quantity);
                    }
                }
                else
                {
                    Debug.LogError(string.Format(
                        ErrorTemplateJsonHasNotField, 
                        "ParseRewardJson", 
                        "cards"));
                }
            }
            else
            {
                Debug.LogError("[DataParser] reward json is null!");
            }

            return reward;
        }
        
        private static MessageBackendExpeditionsLineData ParseMessageBackendExpetitionLinesDataBe2Fe(
            Header header,
            Queue<byte> dataQueue)
        {
            var message = new MessageBackendExpeditionsLineData(header);
            // Each line record has a fixed 50-byte layout: 34 bytes of integer fields in the order
            // below, then four floats.
            var length = ParseUInt16(ref dataQueue);
            for(int i=0; i < length; ++i)
            {
                var data = new ExpeditionLineData();
                data.League = ParseUInt16(ref dataQueue);
                data.LineId = ParseUInt32(ref dataQueue);
                data.Cost = ParseUInt16(ref dataQueue);
                data.Duration = ParseUInt32(ref dataQueue);
                // MaxCountPerPeriod is the only signed field in the record.
                data.MaxCountPerPeriod = ParseInt32(ref dataQueue);
                data.MaxSimultaneousMultiplier = ParseUInt32(ref dataQueue);
                data.Priority = ParseUInt16(ref dataQueue);
                data.CardsMin = ParseUInt16(ref dataQueue);
                data.CardsMax = ParseUInt16(ref dataQueue);
                data.CoinsMin = ParseUInt16(ref dataQueue);
                data.CoinsMax = ParseUInt16(ref dataQueue);
                data.PremiumMin = ParseUInt16(ref dataQueue);
                data.PremiumMax = ParseUInt16(ref dataQueue);
                // Writes indices 0 to 3 of CardsProbability, so ExpeditionLineData must already
                // provide an array of at least four entries. The count of four is fixed and not
                // sent on the wire.
                for (int idx = 0; idx < 4; idx++)
                {
                    data.CardsProbability[idx] = ParseFloat(ref dataQueue);
                }
                message.AddLineData(data);
            }
            return message;
        }

        private static MessageBackendExpeditionLaunchesPerPeriod ParseMessageBackendFactoryLaunchesPerPeriodBe2Fe(
            Header header,
            Queue<byte> dataQueue)
        {
            var message = new MessageBackendExpeditionLaunchesPerPeriod(header);
            // The time left is the first field on the wire, so it must be read before the count,
            // even though it is assigned to the message only after the league pairs.
            var timeLeft = ParseUInt32(ref dataQueue);
            var Length = ParseUInt16(ref dataQueue);
            for (var i = 0; i < Length; i++)
            {
                // Each entry is two UInt32 values: league id, then the launch count for that
                // league.
                var leagueId = ParseUInt32(ref dataQueue);
                var countPerPeriod = ParseUInt32(ref dataQueue);
                message.AddFactoryLaunchesData(leagueId, countPerPeriod);
            }
            message.TimeLeft = timeLeft;
            return message;
        }

        private static MessageBackendPremiumBonusData ParseMessageBackendPremiumBonusData(
            Header header,
            Queue<byte> dataQueue)
        {
            // Two UInt32 values, the amount and then the timestamp, both kept raw.
            var amount = ParseUInt32(ref dataQueue);
            var originalTimestamp = ParseUInt32(ref dataQueue);
            return new MessageBackendPremiumBonusData(header, amount, originalTimestamp);
        }

        private static MessageBackendConsumeAvailablePremiumBonus ParseMessageBackendConsumeAvailablePremiumBonus(
            Header header,
            Queue<byte> dataQueue)
        {
            // A status byte, a UInt32 updated amount and a UInt64 timestamp: 13 bytes.
            var gainStatus = ParseByte(ref dataQueue);
            var updatedAmount = ParseUInt32(ref dataQueue);
            var currentUtcTimestamp = ParseUInt64(ref dataQueue);
            return new MessageBackendConsumeAvailablePremiumBonus(header, gainStatus, updatedAmount, currentUtcTimestamp);
        }

        private static MessageBackendCardRarityInDeckLimit ParseMessageCardRarityInDeckLimit(
            Header header, 
            Queue<byte> dataQueue)
        {
            var result = new MessageBackendCardRarityInDeckLimit(header);
            // The rarity count is fixed at four and not sent. The payload is four 6-byte records
            // (rarity byte, limit byte, UInt32 cost), 24 bytes in all.
            for (int i = 0; i < 4; i++)
            {
                var rarity = ParseByte(ref dataQueue);
                var limit = ParseByte(ref dataQueue);
                var cost = ParseUInt32(ref dataQueue);
                result.AddCardRarityData(rarity, new CardRarityData(limit, cost));
            }

            return result;
        }
        
         private static MessageBackendSetActiveDeck ParseMessageBackendSetActiveDeck(Header header, Queue<byte> dataQueue)
        {
            // A single deck id byte.
            var deckId = ParseByte(ref dataQueue);
            return new MessageBackendSetActiveDeck(header, deckId);
        }
         
       private static MessageBackendUpdateUserName ParseMessageBackendUpdateUserName(Header header, Queue<byte> dataQueue)
        {

            // The update-name reply carries only a result byte.
            var result = ParseByte(ref dataQueue);
            return new MessageBackendUpdateUserName(header, result);
        }

        private static MessageBackendCurrentLeaderBoard ParseMessageBackendCurrentLeaderBoard(Header header, Queue<byte> dataQueue)
        {
            var result = new MessageBackendCurrentLeaderBoard(header);
            // The limit is set locally to 50, not read from the payload.
            result.LeaderBoardLimit = 50;

            // Each entry is a UInt64 rating, an Int64 rating delta, a UInt32 region, a UInt64 id,
            // a length-prefixed name, a UInt32 rank and an Int32 rank delta.
            var entryCount = ParseUInt16(ref dataQueue);

            for(int i=0; i < entryCount; ++i)
            {
                var data = new PlayerRating();

                data.Rating = ParseUInt64(ref dataQueue);
                data.RatingDelta = ParseInt64(ref dataQueue);
                // A delta of exactly Int64.MinValue + 1 is replaced with 0 before storing. Every
                // other value, including Int64.MinValue itself, passes through unchanged.
                if (data.RatingDelta == Int64.MinValue + 1)
                {
                    data.RatingDelta = 0;
                }
                data.Region = ParseUInt32(ref dataQueue);
                data.Id = ParseUInt64(ref dataQueue);
                var nameStringLength = ParseUInt16(ref dataQueue);
                data.Name = ParseString(nameStringLength, ref dataQueue);
                // Rank arrives as four bytes but is cut to ushort, which keeps the low 16 bits:
                // 70000 becomes 4464.
                data.Rank = (ushort)ParseUInt32(ref dataQueue);
                data.RankDelta = ParseInt32(ref dataQueue);
                // The rank delta gets the same replacement, using Int32.MinValue + 1.
                if (data.RankDelta == Int32.MinValue + 1)
                {
                    data.RankDelta = 0;
                }
                result.AddRatingData(data);
            }

            return result;
        }
        
        private static MessageBackendUserData ParseMessageBackendUserData(Header header, Queue<byte> dataQueue)
        {
            // Reads the account snapshot field by field in fixed order, so a wrong width on any
            // one field shifts every field after it. Oil, locked oil, max oil, active deck and
            // league are single bytes. Coins and premium are UInt32, ratings are UInt64, and
            // rating deltas are Int64.
            var result = new MessageBackendUserData(header);
            var userNameStringLength = ParseUInt16(ref dataQueue);
            result.Name = ParseString(userNameStringLength, ref dataQueue);
            result.ActiveDeck = ParseByte(ref dataQueue);
            result.Rank = ParseUInt16(ref dataQueue);
            result.League = ParseByte(ref dataQueue);
            result.Coins = ParseUInt32(ref dataQueue);
            result.Oil = ParseByte(ref dataQueue);
            result.Premium = ParseUInt32(ref dataQueue);
            result.LockedOil = ParseByte(ref dataQueue);
            result.PremiumBonus = ParseInt32(ref dataQueue);
            result.PremiumBonusTimestamp = ParseUInt64(ref dataQueue);
            result.MaxOil = ParseByte(ref dataQueue);
            result.RegionNumber = ParseUInt32(ref dataQueue);
            result.RegionalRating = ParseUInt64(ref dataQueue);
            result.GlobalRating = ParseUInt64(ref dataQueue);
            result.RegionalRatingDelta = ParseInt64(ref dataQueue);
            result.GlobalRatingDelta = ParseInt64(ref dataQueue);
            result.RegionalRatingDeltaCurrent = ParseInt64(ref dataQueue);
            result.GlobalRatingDeltaCurrent = ParseInt64(ref dataQueue);
            result.MaxRank = ParseUInt16(ref dataQueue);
            result.Wins = ParseUInt32(ref dataQueue);
            result.FavoriteCardId = ParseUInt32(ref dataQueue);
            result.FavoriteIslandId = ParseUInt32(ref dataQueue);

            // Bought boosters follow as a UInt16 count of UInt32 id and UInt32 count pairs.
            var boosterCount = ParseUInt16(ref dataQueue);

            for (int i=0; i < boosterCount; ++i)
            {
                var boosterId = ParseUInt32(ref dataQueue);
                var boughtCount = ParseUInt32(ref dataQueue);
                result.AddBoughtBooster(boosterId, boughtCount);
            }
            result.LeaderbordId = ParseUInt64(ref dataQueue);
            // SupportId is optional: it is read only when bytes remain after the leaderboard id,
            // so payloads with and without it both parse. If one to three bytes remain, the UInt32
            // read throws and ParseData returns null.
            if (dataQueue.Count > 0)
            {
                result.SupportId = ParseUInt32(ref dataQueue);
            }

            return result;
        }

        private static MessageBackendIslandData ParseMessageBackendIslandData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendIslandData(header);
            // Each island record is a UInt32 id, length-prefixed JSON text and a minimum league
            // byte.
            var length = ParseUInt16(ref dataQueue);
            for (int i = 0; i < length; ++i)
            {
                var islandId = ParseUInt32(ref dataQueue);

                var dataLength = ParseUInt16(ref dataQueue);
                var dataJson = ParseString(dataLength, ref dataQueue);
                var minimumLeague = ParseByte(ref dataQueue);
                // Validation happens only after the whole record is read. Skipping an unknown id
                // with continue therefore still leaves the queue at the start of the next record.
                if (!Enum.IsDefined(typeof(IslandIdEnum), (IslandIdEnum)islandId))
                {
                    Debug.LogError("Invalid IslandId in IslandData skipped: "+islandId);
                    continue;
                }
                // The JSON text is stored as a string in IslandData and is not parsed here.
                var data = new IslandData(
                    (IslandIdEnum)islandId,
                    dataJson,
                    minimumLeague);
                message.AddislandData(data);
            }

            return message;
        }

        /// <summary>
        /// Each record is a fixed 17 bytes: UInt32 id, byte rarity, UInt16 cost, UInt32 game
        /// object type, UInt16 spawn count, UInt16 deploy size, a minimum league byte and a
        /// producible byte.
        /// </summary>
        private static MessageBackendCardData ParseMessageBackendCardData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendCardData(header);
            var length = ParseUInt16(ref dataQueue);
            for (int i = 0; i < length; ++i)
            {
                var cardId = ParseUInt32(ref dataQueue);
                var rarityId = (CardRarityTypeEnum) ParseByte(ref dataQueue);
                var cost = ParseUInt16(ref dataQueue);
                var gameObjectType = ParseUInt32(ref dataQueue);
                var spawnCount = ParseUInt16(ref dataQueue);
                var deploySize = ParseUInt16(ref dataQueue);
                var minimumLeague = ParseByte(ref dataQueue);
                var isProducible = ParseByte(ref dataQueue);
                var data = new CardData(
                    (CardIdEnum) cardId, 
                    rarityId, 
                    cost, 
                    (GameObjectTypeEnum)gameObjectType,
                    spawnCount, 
                    deploySize, 
                    minimumLeague, 
                    Convert.ToBoolean(isProducible));
                message.AddCardData(data);
            }

            return message;
        }

        private static MessageBackendUserCardData ParseMessageBackendUserCardData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendUserCardData(header);
            // Each user card record is nine bytes: UInt32 id, byte level and UInt32 count. Ids are
            // not checked against CardIdEnum.
            var length = ParseUInt16(ref dataQueue);
            for (int i = 0; i < length; ++i)
            {
                var cardId = ParseUInt32(ref dataQueue);
                var level = ParseByte(ref dataQueue);
                var count = ParseUInt32(ref dataQueue);
                var data = new UserCard((CardIdEnum)cardId, level, count);
                message.AddCardData(data);
            }

            return message;
        }

        private static MessageBackendUserDeckData ParseMessageBackendUserDeckData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendUserDeckData(header);
            // Deck count and size are fixed, not sent: three decks, each a byte id, a UInt32
            // island id and exactly 30 UInt32 card slots. That makes 125 bytes per deck and 375 in
            // all.
            for (int i = 0; i < 3; ++i)
            {
                var deck = new Deck();
                deck.Id = ParseByte(ref dataQueue);

                deck.Islandid = (IslandIdEnum)ParseUInt32(ref dataQueue);
                for (int j = 0; j < 30; ++j)
                {
                    var cardId = ParseUInt32(ref dataQueue);
                    // Invalid ids are skipped after their four bytes are consumed, so the queue
                    // stays aligned, but fewer than 30 cards are added to that deck.
                    if (!Enum.IsDefined(typeof(CardIdEnum), (CardIdEnum)cardId))
                    {
                        Debug.LogError("Invalid CardId in UserDeckData skipped: "+cardId);
                        continue;
                    }
                    // Card definitions come from GameCore's card manager at parse time. A card for
                    // which it returns null is dropped without a log.
                    var data = GameCore.Instance.CardManager.GetCardDataById((CardIdEnum)cardId);
                    if (data != null)
                    {
                        deck.AddCard(data);
                    }
                }
                message.AddDeckData(deck);
            }
            return message;
        }
        
        private static MessageBackendCharacterData ParseMessageBackendCharacterData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendCharacterData(header);
            // Each record is a UInt32 card id and a length-prefixed JSON string of parameters. As
            // with island data, the id is checked only after the record has been consumed.
            var length = ParseUInt16(ref dataQueue);
            for (int i = 0; i < length; ++i)
            {
                var cardId = ParseUInt32(ref dataQueue);
                var dataLength = ParseUInt16(ref dataQueue);
                var dataJson = ParseString(dataLength, ref dataQueue);
                if(!Enum.IsDefined(typeof(CardIdEnum),(CardIdEnum)cardId))
                {
                    Debug.LogError("Invalid CardId in CharacterData skipped: "+cardId);
                    continue;
                }
                // Only valid ids reach JSON parsing, so skipped records never build a JSONObject.
                var parameters = new JSONObject(dataJson);
                message.AddCharacteerData((CardIdEnum)cardId, parameters);
            }

            return message;
        }
        private static MessageBackendCombatCancel ParseMessageBackendCombatCancel(Header header)
        {
            // Header-only cancel notice.
            return new MessageBackendCombatCancel(header);
        }

        private static MessageBackendUserProfile ParseMessageBackendUserProfile(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendUserProfile(header);
            // The profile scalars come first, in order: a UInt64 id, a UInt16 max rank, then six
            // UInt32 fields.
            message.PlayerProfile.Id = ParseUInt64(ref dataQueue);
            message.PlayerProfile.MaxRank = ParseUInt16(ref dataQueue);
            message.PlayerProfile.Wins = ParseUInt32(ref dataQueue);
            message.PlayerProfile.CardsAvailable = ParseUInt32(ref dataQueue);
            message.PlayerProfile.FavoriteCardId = ParseUInt32(ref dataQueue);
            message.PlayerProfile.FavoriteIslandId = ParseUInt32(ref dataQueue);
            message.PlayerProfile.CurrentIslandId = ParseUInt32(ref dataQueue);
            message.PlayerProfile.IslandsAvailable = ParseUInt32(ref dataQueue);

            var profileCardsLength = ParseUInt16(ref dataQueue);
            for (int i = 0; i < profileCardsLength; ++i)
            {
                var profileCard = new ProfileCardData();
                // Card ids are resolved through the card manager while reading. The count and
                // level bytes that follow are read whatever the lookup returns, which keeps each
                // 6-byte record aligned.
                profileCard.CardData = GameCore.Instance.CardManager.GetCardDataById((CardIdEnum) ParseUInt32(ref dataQueue));
                profileCard.Count = ParseByte(ref dataQueue);
                profileCard.Level = ParseByte(ref dataQueue);
                message.PlayerProfile.AddProfileCardData(profileCard);
            }

            // Counters follow as a UInt16 count of 9-byte records, each read by
            // ParseProfileCounter.
            var profileCountersLength = ParseUInt16(ref dataQueue);
            for (int i = 0; i < profileCountersLength; ++i)
            {
                var counter = ParseProfileCounter(ref dataQueue);
                message.PlayerProfile.AddCounter(counter);
            }

            return message;
        }

        /// <summary>
        /// Reads one counter: a byte type, a UInt32 auxiliary number and an Int32 value. The type
        /// byte is cast to CounterType without a range check, and the value goes into the counter's
        /// nested value field.
        /// </summary>
        private static Counter ParseProfileCounter(ref Queue<byte> dataQueue)
        {
            var typeT = ParseByte(ref dataQueue);
            var auxT = ParseUInt32(ref dataQueue);
            var valueInt = ParseInt32(ref dataQueue);
            var id = new CounterDescriptor {type = (CounterType) typeT, auxNumber = auxT};
            var count = new Counter {id = id, value = {value = valueInt}};

            return count;
        }

        private static MessageUserIslandsData ParseMessageUserIslandsData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageUserIslandsData(header);
            // A UInt16 count, then that many UInt32 island ids. Unlike the island data parser,
            // these ids are not validated.
            var length = ParseUInt16(ref dataQueue);
            for (int i = 0; i < length; ++i)
            {
                var islandId = ParseUInt32(ref dataQueue);
                message.AddIsland((IslandIdEnum) islandId);
            }

            return message;
        }
        
        private static MessageBackendPurchasableProductsData ParseMessageBackendPurchasableProductsData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendPurchasableProductsData(header);
            // Each record is a length-prefixed product id string, a UInt32 consumability type, a
            // length-prefixed description JSON and an Int64 time left.
            var productsLength = ParseUInt16(ref dataQueue);
            for (int i = 0; i < productsLength; ++i)
            {
                var sipmleIdLength = ParseUInt16(ref dataQueue);
                var simpleIdString = ParseString(sipmleIdLength, ref dataQueue);
                var consumableType = ParseUInt32(ref dataQueue);
                var jsonLength = ParseUInt16(ref dataQueue);
                var descriptionJsonString = ParseString(jsonLength, ref dataQueue);
                var timeLeft = ParseInt64(ref dataQueue);
                // Type 0 is rejected only after the whole record has been read, so the next record
                // still starts in the right place.
                if (consumableType == 0)
                {
                    Debug.LogError("DataParser. can not parse purchasable product. Consumability type: 0.");
                    continue;
                }
                // The string id is wrapped as ExternalProductId, which ParseProductDescription
                // casts back for the Premium and Special groups.
                IProduct product = ParseProductDescription(
                        descriptionJsonString,
                        new ExternalProductId(simpleIdString),
                        timeLeft
                    );
                // Descriptions that fail to parse come back null and are left out of the message.
                if (product != null)
                {
                    (product as ExternalProduct).SetConsumabilityType(GetConsumabilityTypeById(consumableType));
                    message.AddExternalProduct(product);
                }

            }

            return message;
        }

        /// <summary>
        /// Maps the wire type to Unity IAP's ProductType: 1 is consumable, 2 non-consumable, 3
        /// subscription. Any other value falls back to consumable; 0 never reaches here, because
        /// the caller drops it.
        /// </summary>
        private static ProductType GetConsumabilityTypeById(uint id)
        {
            switch (id)
            {
                case 1:
                    return ProductType.Consumable;
                case 2:
                    return ProductType.NonConsumable;
                case 3:
                    return ProductType.Subscription;
                default:
                    return ProductType.Consumable;
            }
        }

        private static MessageBackendAvailableInternalProductData ParseMessageBackendAvailableInternalProductData(Header header, Queue<byte> dataQueue)
        {
            var message = new MessageBackendAvailableInternalProductData(header);
            // Three Int32 settings come first. They are stored before the product loop because
            // each product reuses the first two as defaults.
            message.MaxSameBoosters = ParseInt32(ref dataQueue);
            message.CostIncreaseMaxCount = ParseInt32(ref dataQueue);
            message.ClearTimeLeft = ParseInt32(ref dataQueue);
            
            var productsLength = ParseUInt16(ref dataQueue);
            for (int i = 0; i < productsLength; ++i)
            {
                // Each record is a UInt32 id, a length-prefixed description JSON, a UInt32 cost
                // and an Int64 time left.
                var id = ParseUInt32(ref dataQueue);
                var jsonLength = ParseUInt16(ref dataQueue);
                var descriptionJsonString = ParseString(jsonLength, ref dataQueue);
                var cost = ParseUInt32(ref dataQueue);
                var timeLeft = ParseInt64(ref dataQueue);
                // Cost, time left and both message-wide defaults are passed on; only the Booster
                // branch makes use of the defaults.
                IProduct product = ParseProductDescription(
                    descriptionJsonString, 
                    new InternalProductId(id), 
                    timeLeft, 
                    cost, 
                    message.MaxSameBoosters,
                    message.CostIncreaseMaxCount
                    );
                if (product != null)
                {
                    message.AddProduct(product);
                }
            }

            return message;
        }

        /// <summary>
        /// Builds a product from its description JSON. GroupType picks the branch. Booster, Coins
        /// and Oil build internal products and cast id to InternalProductId, while Premium and
        /// Special build external products and cast it to ExternalProductId, so the id type must
        /// match the group. Returns null for JSON-null input, an unknown group, a missing data
        /// field or Booster object, or an external group whose For currency is not External.
        /// </summary>
        private static IProduct ParseProductDescription(
            string jsonString,
            ProductId id,
            long timeLeft,
            uint cost = 0,
            int maxBoostersDefault = 0,
            int costIncreaseMaxCountDefault = 0)
        {
            var json = new JSONObject(jsonString);
            IProduct product = null;
            if (json != null && !json.IsNull)
            {
                byte productGroupTypeToParse = 0;
                // GroupType and ProductType are both read into ProductTypeEnum. A missing key
                // leaves 0 through the byte overload.
                ParseJsonField(json, ref productGroupTypeToParse, "GroupType");
                var productGroupType = (ProductTypeEnum)productGroupTypeToParse;

                byte productType = 0;
                ParseJsonField(json, ref productType, "ProductType");
                var internalProductType = (ProductTypeEnum)productType;

                uint kitType = 0;
                ParseJsonField(json, ref kitType, "KitType");

                byte forCurrencyType = 0;
                ParseJsonField(json, ref forCurrencyType, "For");
                var currencyType = (ProductCurrencyTypeEnum)forCurrencyType;

                // Starts empty, so the part loop below has nothing to add when no branch finds a
                // data field.
                List<JSONObject> productParts = new List<JSONObject>();

                switch (productGroupType)
                {
                    case ProductTypeEnum.Booster:
                        if (json.HasField("Booster"))
                        {
                            JSONObject boosterTypeJson = json["Booster"];
                            uint boosterTypeTemp = 0;
                            // Index, the multiplier and both counts come from the nested Booster
                            // object, not from the top level.
                            ParseJsonField(boosterTypeJson, ref boosterTypeTemp, "Index");
                        
                            int boosterSubsequentCostMultiplierTemp = 0;
                            ParseJsonField(boosterTypeJson, ref boosterSubsequentCostMultiplierTemp, "SubsequentBaseCostMultiplier");
                            // SubsequentBaseCostMultiplier is taken as a raw FixedPoint value, not
                            // as a plain number.
                            var boosterSubsequentCostMultiplier = FixedPoint.FromRaw(boosterSubsequentCostMultiplierTemp);

                            int boosterCostIncreaseMaxCount = 0;
                            ParseJsonField(boosterTypeJson, ref boosterCostIncreaseMaxCount, "CostIncreaseMaxCount");
                            // A JSON value of -1 means use the message-wide CostIncreaseMaxCount.
                            // A missing key leaves 0 through the int overload, which is not -1, so
                            // it stays 0 instead of taking the default.
                            if (boosterCostIncreaseMaxCount == -1)
                            {
                                boosterCostIncreaseMaxCount = costIncreaseMaxCountDefault;
                            }
                            int boosterMaxCountTemp = 0;
                            ParseJsonField(boosterTypeJson, ref boosterMaxCountTemp, "MaxCount");
                            // Here 0 means use the message-wide MaxSameBoosters. A missing key
                            // also leaves 0, so both fall back to the default.
                            if (boosterMaxCountTemp == 0)
                            {
                                boosterMaxCountTemp = maxBoostersDefault;
                            }

                            if (json.HasField("data"))
                            {
                                productParts = json["data"].list;
                            
                                // The booster receives the group type but not the separate
                                // ProductType value read above.
                                product = new InternalProductBooster(
                                    (InternalProductId)id,
                                    cost,
                                    timeLeft,
                                    kitType,
                                    productGroupType,
                                    currencyType,
                                    boosterTypeTemp,
                                    boosterMaxCountTemp,
                                    boosterCostIncreaseMaxCount,
                                    boosterSubsequentCostMultiplier
                                );
                            }
                        }
                        break;
                    // Coins and Oil share one branch and build a plain InternalProduct, passing
                    // the group and the specific ProductType separately.
                    case ProductTypeEnum.Coins:
                    case ProductTypeEnum.Oil:
                        if (json.HasField("data"))
                        {
                            productParts = json["data"].list;
                            product = new InternalProduct(
                                (InternalProductId) id,
                                cost,
                                timeLeft,
                                kitType,
                                productGroupType,
                                internalProductType,
                                currencyType
                            );
                        }
                        break;
                    case ProductTypeEnum.Premium:
                        // External-only groups: any For value other than External aborts the whole
                        // product with null.
                        if (currencyType != ProductCurrencyTypeEnum.External)
                        {
                            Debug.LogError("DataParser. Can not parse external product. Currency type: " + currencyType);
                            return null;
                        }
                        if (json.HasField("data"))
                        {
                            productParts = json["data"].list;
                            // Premium and Special build the same ExternalProduct and differ only
                            // in the group type stored.
                            product = new ExternalProduct(
                                (ExternalProductId) id,
                                timeLeft,
                                kitType,
                                productGroupType,
                                internalProductType
                            );
                        }
                        break;
                    case ProductTypeEnum.Special:
                        if (currencyType != ProductCurrencyTypeEnum.External)
                        {
                            Debug.LogError("DataParser. Can not parse external product. Currency type: " + currencyType);
                            return null;
                        }
                        if (json.HasField("data"))
                        {
                            productParts = json["data"].list;
                            product = new ExternalProduct(
                                (ExternalProductId) id,
                                timeLeft,
                                kitType,
                                productGroupType,
                                internalProductType
                            );
                        }
                        break;
                    default:
                        break;
                }

                // Parts are added only to a product that was built, and parts that
                // ParseProductPartJson cannot read are skipped.
                if (product != null)
                {
                    for (int i = 0; i < productParts.Count; ++i)
                    {
                        ProductPart part = ParseProductPartJson(productParts[i]);
                        if (part != null)
                        {
                            product.AddProductPart(part);
                        }
                    }
                }
            }

            return product;
        }

        /// <summary>
        /// Builds one product part. PartType chooses which nested object to read: Cards, Coins, Oil
        /// or Premium. If that object is missing, the type is unknown, or the input is null or
        /// JSON-null, the result is null.
        /// </summary>
        private static ProductPart ParseProductPartJson(JSONObject productPartsJson)
        {
            ProductPart result = null;
            if ( productPartsJson != null && !productPartsJson.IsNull)
            {
                byte productPartType = 0;
                ParseJsonField(productPartsJson, ref productPartType, "PartType");

                var type = (ProductPartTypeEnum)productPartType;

                uint kitType = 0;
                ParseJsonField(productPartsJson, ref kitType, "KitType");

                switch (type)
                {
                    case ProductPartTypeEnum.Cards:
                        if (productPartsJson.HasField("Cards"))
                        {
                            JSONObject cardsJson = productPartsJson["Cards"];
                            // A Cards part without a Contains array stays null. An empty array
                            // still yields a part, one with no card data.
                            if (cardsJson.HasField("Contains"))
                            {
                                List<JSONObject> productCardsDataJson = cardsJson["Contains"].list;
                                result = new ProductPartCards(kitType);
                                for (int i = 0; i < productCardsDataJson.Count; i++)
                                {
                                    int rarityTemp = 0;
                                    ParseJsonField(productCardsDataJson[i], ref rarityTemp, "Rarity");
                                    var rarity = (CardRarityTypeEnum)rarityTemp;

                                    uint cardCount = 0;
                                    ParseJsonField(productCardsDataJson[i], ref cardCount, "Count");

                                    uint minSetCount = 0;
                                    ParseJsonField(productCardsDataJson[i], ref minSetCount, "MinSetCount");

                                    uint maxSetCount = 0;
                                    ParseJsonField(productCardsDataJson[i], ref maxSetCount, "MaxSetCount");

                                    // Each entry gives rarity, card count and a min/max set count.
                                    // Missing keys become 0 through the ParseJsonField overloads.
                                    var cardData = new ProductCardData(rarity, cardCount, minSetCount, maxSetCount);

                                    (result as ProductPartCards).AddCardData(cardData);

                                }
                            }
                        }
                        break;
                    case ProductPartTypeEnum.Coins:
                        if (productPartsJson.HasField("Coins"))
                        {
                            JSONObject coinsJson = productPartsJson["Coins"];
                            uint amount = 0;
                            ParseJsonField(coinsJson, ref amount, "Amount");

                            // Coins, Oil and Premium parts share ProductPartCurrency and pass the
                            // part type through, so the three stay distinguishable.
                            result = new ProductPartCurrency(type, kitType, amount);
                        }
                        break;
                    case ProductPartTypeEnum.Oil:
                        if (productPartsJson.HasField("Oil"))
                        {
                            JSONObject oilJson = productPartsJson["Oil"];
                            uint amount = 0;
                            ParseJsonField(oilJson, ref amount, "Amount");

                            result = new ProductPartCurrency(type, kitType, amount);
                        }
                        break; 
                    case ProductPartTypeEnum.Premium:
                        if (productPartsJson.HasField("Premium"))
                        {
                            JSONObject premiumJson = productPartsJson["Premium"];
                            uint amount = 0;
                            ParseJsonField(premiumJson, ref amount, "Amount");

                            result = new ProductPartCurrency(type, kitType, amount);
                        }
                        break; 
                    default:
                        break;
                }
            }
            return result;
        }

        private static MessageBackendPurchaseStart ParseMessageBackendPurchaseStart(Header header, Queue<byte> dataQueue)
        {
            // A length-prefixed product id string, then a result byte.
            var simpleStringIdLength = ParseUInt16(ref dataQueue);
            var simpleStringId = ParseString(simpleStringIdLength, ref dataQueue);
            var result = ParseByte(ref dataQueue);

            return new MessageBackendPurchaseStart(header, new ExternalProductId(simpleStringId), result);
        }

        /// <summary>
        /// External purchase layout: id string, UInt32 version, result byte, receipt string, result
        /// JSON string. The internal fetch below reads its result byte after the JSON instead, so
        /// the two read orders must not be swapped.
        /// </summary>
        private static MessageBackendProductPurchased ParseMessageBackendPurchaseDone(Header header,
            Queue<byte> dataQueue)
        {
            var simpleStringIdLength = ParseUInt16(ref dataQueue);
            var simpleStringId = ParseString(simpleStringIdLength, ref dataQueue);
            var version = ParseUInt32(ref dataQueue);
            var result = ParseByte(ref dataQueue);
            var receiptLength = ParseUInt16(ref dataQueue);
            var receipt = ParseString(receiptLength, ref dataQueue);
            var jsonLength = ParseUInt16(ref dataQueue);
            var purchaseResultJson = ParseString(jsonLength, ref dataQueue);
            PurchasedProduct purchasedProductData = ParsePurchasedProduct(PurchaseTypeEnum.External, purchaseResultJson,
                result);
            return new MessageBackendProductPurchased(header, PurchaseTypeEnum.External, new ExternalProductId(simpleStringId), version,
                purchasedProductData, result, receipt);
        }

        private static MessageBackendProductPurchased ParseMessageBackendInternalProductFetched(Header header,
            Queue<byte> dataQueue)
        {
            // Internal layout: UInt32 id, UInt32 version, result JSON, then the result byte.
            var id = ParseUInt32(ref dataQueue);
            var version = ParseUInt32(ref dataQueue);

            var jsonLength = ParseUInt16(ref dataQueue);
            var purchaseResultJson = ParseString(jsonLength, ref dataQueue);

            var result = ParseByte(ref dataQueue);

            PurchasedProduct purchasedProductData = ParsePurchasedProduct(PurchaseTypeEnum.Internal, purchaseResultJson,
                result);
            return new MessageBackendProductPurchased(header, PurchaseTypeEnum.Internal, new InternalProductId(id), version,
                purchasedProductData, result);
        }

        /// <summary>
        /// Builds the purchase result. Result is set from the byte before the JSON is examined, so
        /// even a null or JSON-null payload gives a PurchasedProduct that carries its result, with
        /// no currency or cards.
        /// </summary>
        private static PurchasedProduct ParsePurchasedProduct(
            PurchaseTypeEnum purchaseType,
            string jsonString,
            byte result)
        {
            var json = new JSONObject(jsonString);
            var purchasedProductData = new PurchasedProduct(purchaseType);
            purchasedProductData.Result = result;
            if (json != null && !json.IsNull)
            {
                // Currency keys sit at the top level here, unlike ParseRewardJson, where they are
                // nested under currency.
                ParseJsonField(json, ref purchasedProductData.CurrencyDelta.Coins, "coins");
                ParseJsonField(json, ref purchasedProductData.CurrencyDelta.Oil, "oil");
                ParseJsonField(json, ref purchasedProductData.CurrencyDelta.Premium, "premium");
                if (json.HasField("cards"))
                {
                    List<JSONObject> cardsArray = json["cards"].list;
                    for (int i = 0; i < cardsArray.Count; ++i)
                    {
                        uint id = 0;
                        ParseJsonField(cardsArray[i], ref id, "id");

                        // Quantity goes through the ushort overload, so values above 65535 wrap
                        // (70000 becomes 4464), and a missing key gives 0.
                        ushort quantity = 0;
                        ParseJsonField(cardsArray[i], ref quantity, "quantity");

                        purchasedProductData.AddCard(id, quantity);
                    }
                }
            }

            return purchasedProductData;
        }

        private static MessageFinalizePreparedAction ParseMessageFinalizePreparedAction(Header header, Queue<byte> dataQueue)
        {
            // One type byte.
            var type = ParseByte(ref dataQueue);
            return new MessageFinalizePreparedAction(header, type);
        }
        
        private static MessageProductsPresentationData ParseMessageProductsPresentationData(
            Header header,
            Queue<byte> dataQueue)
        {
            var message = new MessageProductsPresentationData(header);
            // The whole payload is one length-prefixed JSON string.
            var jsonStringLength = ParseUInt16(ref dataQueue);
            var jsonString = ParseString(jsonStringLength, ref dataQueue);
            ParseProductsOrder(message, jsonString);

            return message;
        }

        /// <summary>
        /// Fills the presentation order from the order array, adding elements in array order. Null,
        /// JSON-null or order-less JSON leaves the message empty without a log.
        /// </summary>
        private static void ParseProductsOrder(MessageProductsPresentationData message, string strJson)
        {
            var json = new JSONObject(strJson);
            if (json != null && !json.IsNull)
            {
                if (json.HasField("order"))
                {
                    var productsArray = json["order"].list;
                    for (var i = 0; i < productsArray.Count; i++)
                    {
                        // Each element's number is cast to ProductTypeEnum, truncating any
                        // fraction, so 2.7 becomes value 2.
                        var typeOfProduct = (ProductTypeEnum) productsArray[i].n;
                        message.AddProduct(typeOfProduct);
                    }
                }

            }
        }
        
        private static MessageBackendUpdatePushNotificationToken BackendUpdatePushNotificationToken(Header header, Queue<byte> dataQueue)
        {
            // A single result byte.
            var result = ParseByte(ref dataQueue);
            return new MessageBackendUpdatePushNotificationToken(header, result);
        }

        private static MessageBattleHandshake ParseMessageBattleHandshake(Header header, Queue<byte> dataQueue)
        {
            // Same length-prefixed string layout as the gateway and backend handshakes.
            var stringLength = ParseUInt16(ref dataQueue);
            var message = ParseString(stringLength, ref dataQueue);

            return new MessageBattleHandshake(header, message);
        }

        /// <summary>
        /// The read order is timeout, deck shuffle seed, player byte, two scenario strings, a UInt16
        /// enemy rank and a byte enemy league. The scenarios are parsed only after every byte has
        /// been read.
        /// </summary>
        private static MessageBattleCombatPrepare ParseMessageBattleCombatPrepare(Header header, Queue<byte> dataQueue)
        {

            var combatStartTimeout = ParseInt32(ref dataQueue);
            var deckShuffleSeed = ParseUInt32(ref dataQueue);
            // The player byte later becomes the LogicPlayerType of the prepare data; the shuffle
            // seed before it is unsigned and the timeout is signed.
            var playerNodeTypeId = ParseByte(ref dataQueue);

            var scenarioDataStringLength = ParseUInt16(ref dataQueue);
            var scenarioDataJson = ParseString(scenarioDataStringLength, ref dataQueue);

            var opponentScenarioDataStringLength = ParseUInt16(ref dataQueue);
            var opponentScenarioDataJson = ParseString(opponentScenarioDataStringLength, ref dataQueue);

            var enemyRank = ParseUInt16(ref dataQueue);

            var enemyLeague = ParseByte(ref dataQueue);

            // A malformed scenario throws out of ParseWaveScenario, and ParseData then turns the
            // whole message into null.
            var scenario = ParseWaveScenario(scenarioDataJson);
            var opponentScenario = ParseWaveScenario(opponentScenarioDataJson);
            BattleManagerPrepareData data = new BattleManagerPrepareData(
                    (LogicPlayerType)playerNodeTypeId,
                    deckShuffleSeed,
                    scenario,
                    opponentScenario,
                    enemyRank,
                    enemyLeague
                );
            return new MessageBattleCombatPrepare(header, data);
        }

        /// <summary>
        /// Restore carries transpositions in the same mask format as combat start, then a UInt16
        /// tick and drop records of 11 bytes each.
        /// </summary>
        private static MessageBattleCombatRestore ParseMessageBattleCombatRestore(Header header, Queue<byte> dataQueue)
        {
            //transposition data
            Dictionary<int, int> transpositionData = new Dictionary<int, int>();
            // Each transposition is one Int32 bit mask, and the two lowest set bits give the pair,
            // read from least to most significant. For mask 0x12, bits 1 and 4 are set, so card 1
            // maps to card 4.
            ushort lenCards = ParseUInt16(ref dataQueue);
            int c1 = 0;
            int c2 = 0;
            bool needReadSecond = false; 
            for (int i = 0; i < lenCards; i++)
            {
                // Reset for every mask, so the first set bit of each mask starts a new pair.
                needReadSecond = false;
                var bitArray = ParseBits32(ref dataQueue);
                for (int j = 0; j < bitArray.Length; j++)
                {
                    if (bitArray[j])
                    {
                        if (!needReadSecond)
                        {
                            c1 = j;
                            needReadSecond = true;
                            continue;
                        }
                        else
                        {
                            c2 = j;
                            // Any set bits above the second are ignored.
                            break;
                        }
                    }
                }
                Debug.LogWarning("DataParser. Added transposition data: card1 = " + c1 + "; card2 = " + c2);
                // Keyed by the first index, so if two masks share the same lowest bit, the later
                // pair overwrites the earlier one.
                transpositionData[c1] = c2;
            }
            
            // The restore tick is a UInt16 placed between the transpositions and the drop list.
            var tick = ParseUInt16(ref dataQueue);
            //drops
            ushort lenDropInfos = ParseUInt16(ref dataQueue);
            RestoreDropData[] drops = new RestoreDropData[lenDropInfos];
            for (int i = 0; i < lenDropInfos; i++)
            {
                byte playerId = ParseByte(ref dataQueue);
                uint cardId = ParseUInt32(ref dataQueue);
                ushort cardLevel = ParseUInt16(ref dataQueue);
                ushort dropTick = ParseUInt16(ref dataQueue);
                byte x = ParseByte(ref dataQueue);
                byte y = ParseByte(ref dataQueue);
                // Player and card id are cast to their enums without range checks; x and y are
                // single bytes.
                drops[i] = new RestoreDropData((LogicPlayerType)playerId, (CardIdEnum)cardId, cardLevel, dropTick, x, y);
            }

            var restoreData = new BattleManagerRestoreData(transpositionData, tick, drops);

            return new MessageBattleCombatRestore(header, restoreData);
        }

        /// <summary>
        /// Builds wave settings from scenario JSON. Missing numeric keys default to 0, except
        /// resource_limit, which defaults to 999. Each value is cast to ushort, keeping the low 16
        /// bits, so -1 becomes 65535.
        /// </summary>
        private static WavesScenarioData ParseWaveScenario(string jsonString)
        {
            var json = new JSONObject(jsonString);

            int startTick = 0;
            if (json.HasField("start_tick"))
            {
                json.GetField(ref startTick, "start_tick");
            }
            int periodTick = 0;
            if (json.HasField("period_tick"))
            {
                json.GetField(ref periodTick, "period_tick");
            }
            int resourceInitialValue = 0;
            if (json.HasField("resource_initial_value"))
            {
                json.GetField(ref resourceInitialValue, "resource_initial_value");
            }
            int resourceIncreasePeriod = 0;
            if (json.HasField("resource_increase_period"))
            {
                json.GetField(ref resourceIncreasePeriod, "resource_increase_period");
            }
            int resourceIncreaseValue = 0;
            if (json.HasField("resource_increase_value"))
            {
                json.GetField(ref resourceIncreaseValue, "resource_increase_value");
            }
            int resourceLimit = 999;
            if(json.HasField("resource_limit"))
            {
                json.GetField(ref resourceLimit, "resource_limit");
            }

            var data = new WavesScenarioData(
                (ushort)startTick,
                (ushort)periodTick,
                (ushort)resourceInitialValue,
                (ushort)resourceIncreasePeriod,
                (ushort)resourceIncreaseValue,
                (ushort)resourceLimit
                );

            // Each entry of the cards array gives card_id and count.
            List<JSONObject> cards = json["cards"].list;

            for (int i = 0; i < cards.Count; i++)
            {
                int cardId = 0;
                if (cards[i].HasField("card_id"))
                {
                    cards[i].GetField(ref cardId, "card_id");
                }
                // The id is cast through uint before the enum cast for the IsDefined check. An
                // entry without card_id keeps 0 and survives only if 0 is a defined CardIdEnum
                // value.
                if (!Enum.IsDefined(typeof(CardIdEnum), (CardIdEnum)(uint)cardId))
                {
                    Debug.LogError("Invalid CardId in WavesScenario skipped: "+cardId);
                    continue;
                }
                
                int count = 0;
                if (cards[i].HasField("count"))
                {
                    cards[i].GetField(ref count, "count");
                }
                
                // count is narrowed to byte, so 300 becomes 44, and a missing count gives 0.
                data.AddWaveUnitData((CardIdEnum) cardId, (byte)count);
            }

            return data;
        }

        private static MessageBattleDropCardEvent ParseMessageBattleDropCardEvent(Header header, Queue<byte> dataQueue)
        {
            // Layout: byte player, UInt32 card id, UInt16 x, UInt16 y, byte cards to draw, byte
            // fight steps, byte attempt, UInt16 deck count, 14 bytes in all.
            var logicPlayerType = (LogicPlayerType)ParseByte(ref dataQueue);
            var cardId = (CardIdEnum)ParseUInt32(ref dataQueue);
            // x takes two bytes on the wire but only the low byte is kept, so 300 becomes 44; y
            // keeps all 16 bits.
            var tile_x = (byte)ParseUInt16(ref dataQueue);
            var tile_y = ParseUInt16(ref dataQueue);
            var cardsToDraw = ParseByte(ref dataQueue);
            var fightStepsToTryAction = ParseByte(ref dataQueue);
            var actionAttempt = ParseByte(ref dataQueue);
            var numberAvailableCardsInDeck =  ParseUInt16(ref dataQueue);
            return new MessageBattleDropCardEvent(header, logicPlayerType, cardId, tile_x, tile_y, cardsToDraw, fightStepsToTryAction, actionAttempt, numberAvailableCardsInDeck);
        }

        private static MessageBattleCombatNotFound ParseMessageBattleCombatNotFound(Header header)
        {
            return new MessageBattleCombatNotFound(header);
        }

        private static MessageBattleCombatStart ParseMessageBattleCombatStart(Header header, Queue<byte> dataQueue)
        {
            var result = new MessageBattleCombatStart(header);
            // Transposition masks are decoded the same way as in the restore parser, and each pair
            // goes to AddTransposition in arrival order.
            var lenCards = ParseUInt16(ref dataQueue);
            int c1 = 0;
            int c2 = 0;
            bool needReadSecond = false;
            for (int i = 0; i < lenCards; i++)
            {
                needReadSecond = false;
                var bitArray = ParseBits32(ref dataQueue);
                for(int j =0; j < bitArray.Length; j++)
                {
                    if (bitArray[j])
                    {
                        if (!needReadSecond)
                        {
                            c1 = j;
                            needReadSecond = true;
                            continue;
                        }
                        else
                        {
                            c2 = j;
                            break;
                        }
                    }
                }
                Debug.LogWarning("DataParser. Added transposition data: card1 = " + c1 + "; card2 = "+c2);
                result.AddTransposition(c1, c2);
            }

            return result;
        }

        private static MessageBattleCombatEnded ParseMessageBattleCombatEnded(Header header, Queue<byte> dataQueue)
        {
            // Layout: byte player, UInt16 reason, byte league change, signed byte rating change.
            var logicPlayerTypeId = (LogicPlayerType)ParseByte(ref dataQueue);
            var reason = ParseUInt16(ref dataQueue);
            var leagueChange = ParseByte(ref dataQueue);
            // The rating change is signed, so 0xFE reads as -2 and 0x05 as 5.
            var ratingChange = ParseSByte(ref dataQueue);
            return new MessageBattleCombatEnded(header, logicPlayerTypeId, reason, leagueChange, ratingChange);
        }

        private static MessageBattleShowSmile ParseMessageBattleShowSmileRequest(Header header, Queue<byte> dataQueue)
        {
            // One smile id byte.
            var smileId = ParseByte(ref dataQueue);
            return new MessageBattleShowSmile(header, smileId);
        }

        private static MessageBattleBothPlayersReadyForFight ParseMessageBattleBothPlayersReadyForFight(Header header)
        {
            return new MessageBattleBothPlayersReadyForFight(header);
        }

        private static MessageBattleOpponentDisconnected ParseMessageBattleOpponentDisconnected(Header header)
        {
            return new MessageBattleOpponentDisconnected(header);
        }

        private static MessageBattleOpponentReconnected ParseMessageBattleOpponentReconnected(Header header)
        {
            return new MessageBattleOpponentReconnected(header);
        }

        private static MessageSharedPong ParseMessageSharedPong(Header header)
        {

            // Pong carries no payload.
            return new MessageSharedPong(header);
        }

        /// <summary>
        /// Logs when fewer than length bytes remain but neither throws nor stops the read. The
        /// reader then takes what is left, and any failure comes from BitConverter or from the data
        /// that follows.
        /// </summary>
        private static void CheckLength(
            int length, 
            Queue<byte> dataQueue)
        {
            if (length > dataQueue.Count)
            {
                Debug.LogError("Message length error! Opcode name: "+ _currentOpcode + "; "+ (ushort) _currentOpcode);
            }
        }

        /// <summary>
        /// Single-byte check: logs on an empty queue. The Dequeue that follows then throws
        /// InvalidOperationException, which ParseData catches.
        /// </summary>
        private static void CheckLength(Queue<byte> dataQueue)
        {
            if (dataQueue.Count == 0)
            {
                Debug.LogError("Message length error! Opcode name: "+ _currentOpcode + "; "+ (ushort) _currentOpcode);
            }
        }

        /// <summary>
        /// The fixed-width readers dequeue the needed bytes and decode them with BitConverter,
        /// which follows the platform byte order: least significant byte first on little-endian
        /// platforms. If the queue runs short, the loop stops early and BitConverter throws
        /// ArgumentException on the short array.
        /// </summary>
        public static ushort ParseUInt16(ref Queue<byte> dataQueue)
        {
            CheckLength(2,dataQueue);
            var dataToParse = new List<byte>(2);
            for (int i = 0; i < 2 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }

            return BitConverter.ToUInt16(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// Same pattern with four bytes; on little-endian, 01 00 00 00 decodes to 1.
        /// </summary>
        public static uint ParseUInt32(ref Queue<byte> dataQueue)
        {
            CheckLength(4, dataQueue);
            var dataToParse = new List<byte>(4);
            for (int i = 0; i < 4 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }
            return BitConverter.ToUInt32(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// Eight-byte signed read; eight 0xFF bytes decode to -1.
        /// </summary>
        public static long ParseInt64(ref Queue<byte> dataQueue)
        {
            CheckLength(8,dataQueue);
            var dataToParse = new List<byte>(8);
            for (int i = 0; i < 8 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }
            return BitConverter.ToInt64(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// Eight-byte unsigned read; the same eight 0xFF bytes decode to 18446744073709551615.
        /// </summary>
        public static ulong ParseUInt64(ref Queue<byte> dataQueue)
        {
            CheckLength(8, dataQueue);
            var dataToParse = new List<byte>(8);
            for (int i = 0; i < 8 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }
            return BitConverter.ToUInt64(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// Four-byte signed read, which also backs ParseBits32.
        /// </summary>
        public static int ParseInt32(ref Queue<byte> dataQueue)
        {
            CheckLength(4, dataQueue);
            var dataToParse = new List<byte>(4);
            for (int i = 0; i < 4 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }
            return BitConverter.ToInt32(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// The four bytes are reinterpreted as an IEEE 754 single, not converted from an integer.
        /// </summary>
        public static float ParseFloat(ref Queue<byte> dataQueue)
        {
            CheckLength(4, dataQueue);
            var dataToParse = new List<byte>(4);
            for (int i = 0; i < 4 && dataQueue.Count > 0; i++)
            {
                dataToParse.Add(dataQueue.Dequeue());
            }
            return BitConverter.ToSingle(dataToParse.ToArray(), 0);
        }

        /// <summary>
        /// Reads length bytes as UTF-8, so length counts bytes, not characters. A length of 0
        /// returns empty without touching the queue. A short queue does not throw: the string is
        /// built from the bytes that remain, and invalid UTF-8 sequences become replacement
        /// characters.
        /// </summary>
        public static string ParseString(int length, ref Queue<byte> dataQueue)
        {
            if (length == 0)
            {
                return string.Empty;
            }

            CheckLength(length, dataQueue);

            var byteArray = new List<byte>(length);
            for (var i = 0; i < length && dataQueue.Count > 0; i++)
            {
                byteArray.Add(dataQueue.Dequeue());
            }

            return Encoding.UTF8.GetString(byteArray.ToArray());
        }
        /// <summary>
        /// Returns the Int32's 32 bits as a BitArray. BitArray orders bits byte by byte, lowest bit
        /// first, so on little-endian platforms index j is bit j of the integer.
        /// </summary>
        public static BitArray ParseBits32(ref Queue<byte> dataQueue)
        {
            var val = ParseInt32(ref dataQueue);
            return new BitArray(BitConverter.GetBytes(val));
            
        }

        /// <summary>
        /// Reads one byte; on an empty queue it logs and then throws.
        /// </summary>
        public static byte ParseByte(ref Queue<byte> dataQueue)
        {
            CheckLength(dataQueue);
            return dataQueue.Dequeue();
        }

        /// <summary>
        /// Reinterprets the byte as signed, so 0x80 to 0xFF map to -128 to -1.
        /// </summary>
        public static sbyte ParseSByte(ref Queue<byte> dataQueue)
        {
            CheckLength(dataQueue);
            return (sbyte) dataQueue.Dequeue();
        }

        /// <summary>
        /// Returns up to length bytes. If the queue runs short, the array is shorter than
        /// requested, and no exception is thrown here.
        /// </summary>
        public static byte[] ParseByteArray(int length, ref Queue<byte> dataQueue)
        {
            CheckLength(length, dataQueue);
            var bytes = new List<byte>(length);
            for (int i = 0; i < length && dataQueue.Count > 0; i++)
            {
                bytes.Add(dataQueue.Dequeue());
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// A missing key logs a warning. The string, int and bool overloads then leave the ref
        /// target unchanged, so it keeps whatever value the caller set.
        /// </summary>
        public static void ParseJsonField(JSONObject json, ref string refField, string fieldName)
        {
            if (json.HasField(fieldName))
            {
                json.GetField(ref refField, fieldName);
            }
            else
            {
                Debug.LogWarning("Json object has not field named '"+ fieldName + "'");
            }
        }
        public static void ParseJsonField(JSONObject json, ref int refField, string fieldName)
        {
            if (json.HasField(fieldName))
            {
                json.GetField(ref refField, fieldName);
            }
            else
            {
                Debug.LogWarning("Json object has not field named '" + fieldName + "'");
            }
        }
        /// <summary>
        /// The narrowing overloads read through a local int that starts at 0 and then cast it. A
        /// missing key therefore overwrites the target with 0 instead of leaving it, and -1 becomes
        /// 4294967295.
        /// </summary>
        public static void ParseJsonField(JSONObject json, ref uint refField, string fieldName)
        {
            var parseField = 0;
            ParseJsonField(json, ref parseField, fieldName);
            refField = (uint)parseField;
        }
        /// <summary>
        /// The cast to ushort keeps the low 16 bits, so 70000 becomes 4464.
        /// </summary>
        public static void ParseJsonField(JSONObject json, ref ushort refField, string fieldName)
        {
            var parseField = 0;
            ParseJsonField(json, ref parseField, fieldName);
            refField = (ushort)parseField;
        }
        /// <summary>
        /// The cast to byte keeps the low 8 bits, so 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public static void ParseJsonField(JSONObject json, ref byte refField, string fieldName)
        {
            var parseField = 0;
            ParseJsonField(json, ref parseField, fieldName);
            refField = (byte)parseField;
        }
        
        /// <summary>
        /// Behaves like the int overload: a missing key leaves the flag as it was.
        /// </summary>
        public static void ParseJsonField(JSONObject json, ref bool refField, string fieldName)
        {
            if (json.HasField(fieldName))
            {
                json.GetField(ref refField, fieldName);
            }
            else
            {
                Debug.LogWarning("Json object has not field named '" + fieldName + "'");
            }
        }
       


    }
}

/*
 * Holds the arguments of one outgoing request. Each constructor or static factory fills only the
 * fields its request uses and leaves the rest at their defaults, so a reader must know which
 * overload built an instance. The factories start from the private parameterless constructor and
 * set the privately settable properties. CreateExchangeCardsData could not be a constructor,
 * because a constructor taking one uint already exists.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Network.Data
{
    public class SendingMessageData
    {
        public readonly uint CardId;
        public readonly ushort Tick;
        public readonly byte PosX;
        public readonly byte PosY;
        public readonly bool IsWinner;
        public readonly byte WinnerTowerHp;
        public readonly byte PreviewId;
        public readonly byte SmileId;
        public readonly ushort InternalId;
        public readonly bool IsPaid;
        public readonly Dictionary<uint, uint> ExchangesDict;
        public readonly byte IsRegional;
        public readonly ulong UserId;

        public string ExternalProductId;

        public readonly byte Platform;
        public readonly byte[] PurchaseData;

        public readonly uint InternalProductId;
        public readonly uint RequestId;

        public readonly byte[] NotificationToken;

        private SendingMessageData()
        {

        }

        /// <summary>
        /// With constant arguments such as (1, 2), overload resolution picks the (byte, ushort)
        /// constructor instead, because byte and ushort are the better conversions for each
        /// argument. Callers need typed values to reach this constructor.
        /// </summary>
        public SendingMessageData(ushort internalId, uint lineId)
        {
            InternalId = internalId;
            LineId = lineId;
        }

        /// <summary>
        /// The dictionary is stored by reference, so later changes by the caller show through this
        /// instance.
        /// </summary>
        public SendingMessageData(ushort internalId, bool isPaid, Dictionary<uint, uint> exchangesDict)
        {
            InternalId = internalId;
            IsPaid = isPaid;
            ExchangesDict = exchangesDict;
        }

        public SendingMessageData(Dictionary<uint, uint> exchangesDict)
        {
            ExchangesDict = exchangesDict;
        }

        public SendingMessageData(uint cardId, ushort tick, byte posX, byte posY, byte previewId)
        {
            CardId = cardId;
            Tick = tick;
            PosX = posX;
            PosY = posY;
            PreviewId = previewId;
        }

        public SendingMessageData(bool isWinner, byte winnerTowerHp)
        {
            IsWinner = isWinner;
            WinnerTowerHp = winnerTowerHp;
        }

        public SendingMessageData(byte smileid, ushort tick)
        {
            SmileId = smileid;
            Tick = tick;
        }

        /// <summary>
        /// A constant argument that fits in a byte resolves to the byte constructor below, not to
        /// this one or the ulong one. An int variable matches none of the three.
        /// </summary>
        public SendingMessageData(uint cardId)
        {
            CardId = cardId;
        }

        public SendingMessageData(byte isRegional)
        {
            IsRegional = isRegional;
        }

        public SendingMessageData(ulong userId)
        {
            UserId = userId;
        }

        public SendingMessageData(string productId)
        {
            ExternalProductId = productId;
        }

        /// <summary>
        /// PurchaseData keeps the caller's array, not a copy.
        /// </summary>
        public SendingMessageData(string productId, uint requestId, byte platform, byte[] data)
        {
            ExternalProductId = productId;
            RequestId = requestId;
            Platform = platform;
            PurchaseData = data;
        }

        public SendingMessageData(uint productId, uint requestId)
        {
            InternalProductId = productId;
            RequestId = requestId;
        }

        public SendingMessageData(byte platform, byte[] token)
        {
            Platform = platform;
            NotificationToken = token;
        }

        public uint LineId { get; private set; }
        public int Multiplier { get; private set; }

        public uint Mask { get; private set; }

        public string NegativeReview { get; private set; }

        public byte Rating { get; private set; }

        public static SendingMessageData CreateLaunchExpeditionData(uint lineId, int multiplier)
        {
            // All readonly fields stay at their defaults, because only a constructor can set them.
            SendingMessageData result = new SendingMessageData();
            result.LineId = lineId;
            result.Multiplier = multiplier;

            return result;
        }

        public static SendingMessageData CreateExchangeCardsData(uint mask)
        {
            SendingMessageData result = new SendingMessageData();
            result.Mask = mask;

            return result;
        }

        public static SendingMessageData CreateNegativeReviewData(string review, byte rating)
        {
            SendingMessageData result = new SendingMessageData();
            result.NegativeReview = review;
            result.Rating = rating;

            return result;
        }
    }
}

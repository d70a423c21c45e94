/*
 * Static utilities: choosing plural words for hour and card counts, turning screen points into
 * logical board coordinates, mirroring logical positions, fixed-point distance and sign helpers,
 * MD5 hex hashing, time formatting and list shuffling. The static constructor fills the
 * per-language interval tables once. GetHoursText and GetCardsText scan those tables in insertion
 * order and return the first match. The coordinate helpers read the current player and the
 * inversion flag from GameCore's battle manager, so they need it to exist when called.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.BattleSystem.Map;
using Assets.Scripts.Logic;
using LorbeRen;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.Shared
{
    public static class Helper
    {
        #region HoursValueInterpreting
        
        // class for interpreting hour text dependent of value
        private class TextInterval
        {
            /// <summary>
            /// Both bounds are inclusive, so TextInterval(2, 4, ...) matches 2, 3 and 4.
            /// </summary>
            public int Min;
            public int Max;
            public string Text;

            public TextInterval(int min, int max, string text)
            {
                Min = min;
                Max = max;
                Text = text;
            }
            
            public bool IsValueInInterval(int value)
            {
                if (value >= Min && value <= Max) return true;
                return false;
            }
        }

        /// <summary>
        /// Maps a language code to its interval list; it is filled only in the static constructor.
        /// </summary>
        private static Dictionary<string, List<TextInterval>> _hoursTextData;
        
        private const string RuHoursText1 = "час";
        private const string RuHoursText2 = "часа";
        private const string RuHoursText3 = "часов";
        private const string EnHoursText1 = "hour";
        private const string EnHoursText2 = "hours";
        #endregion
        
        #region CardsValueInterpreting
        /// <summary>
        /// Built the same way as _hoursTextData, but its values are the card key strings that
        /// GetCardsText returns.
        /// </summary>
        private static Dictionary<string, List<TextInterval>> _cardsTextData;
        
        #region ru
        private const string RuCardsText1 = "Countable_Cards_1";
        private const string RuCardsText2 = "Countable_Cards_2_4";
        private const string RuCardsText3 = "Countable_Cards_5+";
        #endregion

        #region en
        /// <summary>
        /// English has only two entries, one for exactly 1 and one for every count from 2 to 9999.
        /// </summary>
        private const string EnCardsText1 = "Countable_Cards_1";
        private const string EnCardsText2 = "Countable_Cards_2_4";
        #endregion
        
        #endregion
        
        static Helper()
        {
            #region interpret for hours
            _hoursTextData = new Dictionary<string, List<TextInterval>>();
            
            // ru
            var curLangList = new List<TextInterval>();
            // In the Russian table, counts ending in 1 (except 11) get RuHoursText1, counts ending
            // in 2 to 4 (except 12 to 14) get RuHoursText2, and the rest get RuHoursText3.
            // Together the intervals cover exactly 1 to 100.
            curLangList.Add(new TextInterval(1, 1, RuHoursText1));
            curLangList.Add(new TextInterval(21, 21, RuHoursText1));
            curLangList.Add(new TextInterval(31, 31, RuHoursText1));
            curLangList.Add(new TextInterval(41, 41, RuHoursText1));
            curLangList.Add(new TextInterval(51, 51, RuHoursText1));
            curLangList.Add(new TextInterval(61, 61, RuHoursText1));
            curLangList.Add(new TextInterval(71, 71, RuHoursText1));
            curLangList.Add(new TextInterval(81, 81, RuHoursText1));
            curLangList.Add(new TextInterval(91, 91, RuHoursText1));

            curLangList.Add(new TextInterval(2, 4, RuHoursText2));
            curLangList.Add(new TextInterval(22, 24, RuHoursText2));
            curLangList.Add(new TextInterval(32, 34, RuHoursText2));
            curLangList.Add(new TextInterval(42, 44, RuHoursText2));
            curLangList.Add(new TextInterval(52, 54, RuHoursText2));
            curLangList.Add(new TextInterval(62, 64, RuHoursText2));
            curLangList.Add(new TextInterval(72, 74, RuHoursText2));
            curLangList.Add(new TextInterval(82, 84, RuHoursText2));
            curLangList.Add(new TextInterval(92, 94, RuHoursText2));

            curLangList.Add(new TextInterval(5, 20, RuHoursText3));
            curLangList.Add(new TextInterval(25, 30, RuHoursText3));
            curLangList.Add(new TextInterval(35, 40, RuHoursText3));
            curLangList.Add(new TextInterval(45, 50, RuHoursText3));
            curLangList.Add(new TextInterval(55, 60, RuHoursText3));
            curLangList.Add(new TextInterval(65, 70, RuHoursText3));
            curLangList.Add(new TextInterval(75, 80, RuHoursText3));
            curLangList.Add(new TextInterval(85, 90, RuHoursText3));
            curLangList.Add(new TextInterval(95, 100, RuHoursText3));

            // Each language is registered once; Dictionary.Add would throw on a repeated key.
            _hoursTextData.Add("ru", curLangList);

            // en
            curLangList = new List<TextInterval>();
            curLangList.Add(new TextInterval(1, 1, EnHoursText1));
            // Zero, negative counts and counts above 9999 match nothing here.
            curLangList.Add(new TextInterval(2, 9999, EnHoursText2));

            _hoursTextData.Add("en", curLangList);

            #endregion

            #region interpret for cards
            _cardsTextData = new Dictionary<string, List<TextInterval>>();

            // ru
            curLangList = new List<TextInterval>();
            // Uses the same interval layout as the Russian hours table, mapped to the card keys.
            curLangList.Add(new TextInterval(1, 1, RuCardsText1));
            curLangList.Add(new TextInterval(21, 21, RuCardsText1));
            curLangList.Add(new TextInterval(31, 31, RuCardsText1));
            curLangList.Add(new TextInterval(41, 41, RuCardsText1));
            curLangList.Add(new TextInterval(51, 51, RuCardsText1));
            curLangList.Add(new TextInterval(61, 61, RuCardsText1));
            curLangList.Add(new TextInterval(71, 71, RuCardsText1));
            curLangList.Add(new TextInterval(81, 81, RuCardsText1));
            curLangList.Add(new TextInterval(91, 91, RuCardsText1));

            curLangList.Add(new TextInterval(2, 4, RuCardsText2));
            curLangList.Add(new TextInterval(22, 24, RuCardsText2));
            curLangList.Add(new TextInterval(32, 34, RuCardsText2));
            curLangList.Add(new TextInterval(42, 44, RuCardsText2));
            curLangList.Add(new TextInterval(52, 54, RuCardsText2));
            curLangList.Add(new TextInterval(62, 64, RuCardsText2));
            curLangList.Add(new TextInterval(72, 74, RuCardsText2));
            curLangList.Add(new TextInterval(82, 84, RuCardsText2));
            curLangList.Add(new TextInterval(92, 94, RuCardsText2));

            curLangList.Add(new TextInterval(5, 20, RuCardsText3));
            curLangList.Add(new TextInterval(25, 30, RuCardsText3));
            curLangList.Add(new TextInterval(35, 40, RuCardsText3));
            curLangList.Add(new TextInterval(45, 50, RuCardsText3));
            curLangList.Add(new TextInterval(55, 60, RuCardsText3));
            curLangList.Add(new TextInterval(65, 70, RuCardsText3));
            curLangList.Add(new TextInterval(75, 80, RuCardsText3));
            curLangList.Add(new TextInterval(85, 90, RuCardsText3));
            curLangList.Add(new TextInterval(95, 100, RuCardsText3));

            _cardsTextData.Add("ru", curLangList);

            // en
            curLangList = new List<TextInterval>();
            curLangList.Add(new TextInterval(1, 1, EnCardsText1));
            curLangList.Add(new TextInterval(2, 9999, EnCardsText2));

            _cardsTextData.Add("en", curLangList);


            #endregion
        }

        #region Players

/// <summary>
/// Returns opponent of provided player, e.g. for White will return Black, for Both will return Both
/// </summary>
public static LogicPlayerType GetOpponentPlayerType(LogicPlayerType player)
{
    return player == LogicPlayerType.White ? LogicPlayerType.Black : player == LogicPlayerType.Black ? LogicPlayerType.White : player;
}
        #endregion

        #region GUI & Game Logic

        /// <summary>
        /// Worked example: a ray origin offset of (1.1, 0.88) from the islands pivot gives logical
        /// (2, 2) before any inversion. The method needs a main camera, the pivot object and
        /// GameCore's battle manager.
        /// </summary>
        public static UnityEngine.Vector2 ScreenPointToLogicalPosition(Vector3 screenPosition)
        {
            // convert screen point to 3D-world ray
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(screenPosition);
            // this is config coordinate (see Methods help for AATime.LogicalPositionToTransformsPosition)
            UnityEngine.Vector3 pos = ray.origin - AASettings.bothIslandsPivot.transform.position;
            // convert config coordinate to logic coordinate
            UnityEngine.Vector2 newPos = new UnityEngine.Vector2(pos.x / 0.55f, pos.y / 0.44f);
            // check whether logic coordinates are inverted 
            if (GameCore.Instance.BattleManager.InvertedLogicCoordinates)
            {
                newPos = InvertLogicalPosition(newPos);
            }
            return newPos;
        }

        /// <summary>
        /// Mirrors a logical point through (9, 16), so (3, 5) becomes (15, 27). Applying it twice
        /// gives back the original point.
        /// </summary>
        public static Vector2 InvertLogicalPosition(Vector2 pos)
        {
            pos.x = 18f - pos.x;
            pos.y = 32f - pos.y;
            return pos;
        }

        public static FixedPointVector2 InvertLogicalPosition(FixedPointVector2 pos)
        {
            pos.X = (FixedPoint)18f - pos.X;
            pos.Y = (FixedPoint)32f - pos.Y;
            return pos;
        }

        /// <summary>
        /// Z is left unchanged.
        /// </summary>
        public static FixedPointVector3 InvertLogicalPosition(FixedPointVector3 pos)
        {
            pos.X = (FixedPoint)18f - pos.X;
            pos.Y = (FixedPoint)32f - pos.Y;
            return pos;
        }

        /// <summary>
        /// Inverts when exactly one condition holds: the position belongs to the other player, or
        /// the battle uses inverted coordinates. Example: the local player is White, the position
        /// is Black's and there is no inversion, so true XOR false mirrors it; with inversion on,
        /// true XOR true leaves it as is.
        /// </summary>
        public static FixedPointVector3 GetLogicalPositionForPlayer(FixedPointVector3 pos, LogicPlayerType player)
        {
            // if we are playing for white but position is black, or we are playing for black but position is white
            // then we must invert position
            if (((player != GameCore.Instance.BattleManager.PlayerType) ^ GameCore.Instance.BattleManager.InvertedLogicCoordinates))
            {
                pos = InvertLogicalPosition(pos);
            }
            return pos;
        }

        // approximate calculation (no sqrt):
		// if called between two points, with the absolute differences of x and y
		// abs(x) = a and abs(y) = b, (a + b/2) and (b + a/2) is the length of the hypotenuse
		public static FixedPoint GetApproximateDistanceBetweenToPoints(FixedPointVector3 startPoint, FixedPointVector3 endPoint)
        {
            // Works on raw fixed-point integers, and the shift halves the smaller difference,
            // rounding down. Example: differences 4 and 4 give 4 + 2 = 6, against an exact length
            // of about 5.66. Z is ignored.
            int xSrc = startPoint.X.Raw;
            int xDest = endPoint.X.Raw;
            int dx = xDest < xSrc ? xSrc - xDest : xDest - xSrc;
            int ySrc = startPoint.Y.Raw;
            int yDest = endPoint.Y.Raw;
            int dy = yDest < ySrc ? ySrc - yDest : yDest - ySrc;

            if (dx > dy)
                return FixedPoint.FromRaw(dx + (dy >> 1));
            return FixedPoint.FromRaw(dy + (dx >> 1));
        }

        // same as GetApproximateDistanceBetweenToPoints() above (no fixed point)
        public static float GetApproximateDistanceBetweenToPoints(Vector2 startPoint, Vector2 endPoint)
        {
            // Same estimate in floats with no truncation: differences 3 and 4 give 4 + 1.5 = 5.5,
            // against an exact 5.
            float dx = Mathf.Abs(endPoint.x - startPoint.x);
            float dy = Mathf.Abs(endPoint.y - startPoint.y);
            if (dx > dy)
                return dx + dy / 2;
            return dy + dx / 2;
        }

        /// <summary>
        /// Gap between two circles in the XY plane: the centre distance minus both radii, negative
        /// when they overlap. Example: centres 5 apart with radii 1 and 2 give 2.
        /// </summary>
        public static FixedPoint GetDistanceBetweenObjects(IFixedPointPositioned a, IFixedPointPositioned b, FixedPoint radiusA, FixedPoint radiusB)
        {
            FixedPointVector3 distance = a.LogicCoordinates - b.LogicCoordinates;
            FixedPoint finalDistance = (distance.X * distance.X + distance.Y * distance.Y).Sqrt();
            finalDistance -= radiusA;
            finalDistance -= radiusB;
            return finalDistance;
        }

		/// <summary>
		/// Exact Euclidean distance in the XY plane; Z does not contribute.
		/// </summary>
		public static FixedPoint GetDistanceBetweenObjectCenters(IFixedPointPositioned a, IFixedPointPositioned b)
		{
			FixedPoint dx = a.LogicCoordinates.X - b.LogicCoordinates.X;
			FixedPoint dy = a.LogicCoordinates.Y - b.LogicCoordinates.Y;

			return (dx*dx + dy*dy).Sqrt();
		}

		/// <summary>
		/// Skips the square root, so compare its result against squared thresholds.
		/// </summary>
		public static FixedPoint GetSquareDistanceBetweenObjectCenters(IFixedPointPositioned a, IFixedPointPositioned b)
		{
			FixedPoint dx = a.LogicCoordinates.X - b.LogicCoordinates.X;
			FixedPoint dy = a.LogicCoordinates.Y - b.LogicCoordinates.Y;

			return dx * dx + dy * dy;
		}

		#endregion

		#region Crypto

		/// <summary>
		/// Formats each hash byte as two hex digits, so the 16-byte MD5 result gives 32 characters;
		/// upperCase chooses A-F or a-f.
		/// </summary>
		public static string GetMd5(string str, bool upperCase)
		{
			byte[] hash = GetMd5Bytes(str, upperCase);
			StringBuilder sb = new StringBuilder(hash.Length*2);
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString(upperCase ? "X2" : "x2"));
			}
			return sb.ToString();
		}

		public static byte[] GetMd5Bytes(string str, bool upperCase)
		{
			MD5 md5Hasher = new MD5CryptoServiceProvider();
			// Hashes the UTF-8 bytes of the string.
			byte[] data = Encoding.UTF8.GetBytes(str);
			byte[] hash = md5Hasher.ComputeHash(data);
			return hash;
		}

		#endregion

		#region Math
        
        /// <summary>
        /// Returns the sign of a - b as a fixed-point -1, 0 or 1; CompareXYAxis applies this to
        /// each axis and sets Z to 0.
        /// </summary>
        public static FixedPoint CompareTwoPoints(FixedPoint a, FixedPoint b)
        {
            return a == b ? FixedPoint.Zero : a > b ? FixedPoint.One : -FixedPoint.One;
        }
        
        public static FixedPointVector3 CompareXYAxis(FixedPointVector3 a, FixedPointVector3 b)
        {
            return new FixedPointVector3(Helper.CompareTwoPoints(a.X, b.X), Helper.CompareTwoPoints(a.Y, b.Y), FixedPoint.Zero);
        }

		#endregion

		#region Map
		public static bool CanMoveOnThisCell(MapCell mapCell, BaseGameObjectMovementType moveMask)
        {
            return true;
        }
		#endregion

		#region Time

		/// <summary>
		/// Real time since startup, so the time scale does not affect it; the fraction is dropped.
		/// </summary>
		public static long GetSinceStartupInMilliseconds()
		{
			return (long) (Time.realtimeSinceStartup*1000);
		}

		public static long GetSinceStartupInSeconds()
		{
			// Whole seconds of real time since startup, with the fraction dropped.
			return (long) Time.realtimeSinceStartup;
		}

		public static long GetTimeStampInSeconds()
        {
            // Seconds since the Unix epoch in UTC, with the fraction dropped.
            return (long)(global::System.DateTime.UtcNow.Subtract(new global::System.DateTime(1970, 1, 1)).TotalSeconds);
        }


        /**
             Takes seconds as input and returns string in M:SS format
         **/
        public static string ConvertSecondsToTimeString(int totalSeconds)
        {
            // Minutes are not folded into hours: 3725 gives 62:05 and 125 gives 2:05.
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;
            return string.Format("{0}:{1:D2}", minutes, seconds);
        }

	    public static float Color255ToColor1(float color255)
	    {
		    // Equals color255 / 255, so 51 gives 0.2; 0 gives 0 because 255 divided by 0 is
		    // infinity in float math.
		    return 1/(255/color255);
	    }

	    /// <summary>
	    /// Unknown language codes and counts outside every interval return an empty string.
	    /// Example: ru with 23 matches 22-24 and returns RuHoursText2, while 0 returns empty.
	    /// </summary>
	    public static string GetHoursText(int hours, string languageCode)
	    {
	        if (_hoursTextData.ContainsKey(languageCode))
	        {
	            for (int i = 0; i < _hoursTextData[languageCode].Count; ++i)
	            {
	                if (_hoursTextData[languageCode][i].IsValueInInterval(hours))
	                {
	                    // The first match returns, so list order decides when intervals overlap.
	                    return _hoursTextData[languageCode][i].Text;
	                }
	            }
	        }

	        return string.Empty;
	    }
	    
        /// <summary>
        /// Same lookup as GetHoursText, run over the card table, and it returns key strings.
        /// </summary>
        public static string GetCardsText(int cards, string languageCode)
        {
            if (_cardsTextData.ContainsKey(languageCode))
            {
                for (int i = 0; i < _cardsTextData[languageCode].Count; ++i)
                {
                    if (_cardsTextData[languageCode][i].IsValueInInterval(cards))
                    {
                        return _cardsTextData[languageCode][i].Text;
                    }
                }
            }

            return string.Empty;
        }
        #endregion
        
        /// <summary>
        /// Builds a shuffled copy and leaves the input unchanged. Each step picks a random index in
        /// the shrinking working list (the upper bound of Range is exclusive) and removes that
        /// item, so every element appears exactly once. An empty list gives an empty list.
        /// </summary>
        public static IList<T> MixList<T>(IList<T> originalList)
        {
            IList<T> mixedList = new List<T>(originalList.Count);
            IList<T> tempList = new List<T>(originalList);
            int maxRandomValue = originalList.Count;
            for (int i = 0; i < originalList.Count; ++i)
            {
                int randomIndex = UnityEngine.Random.Range(0, maxRandomValue);
                mixedList.Add(tempList[randomIndex]);
                tempList.RemoveAt(randomIndex);
                maxRandomValue--;
            }

            return mixedList;
        }

        /// <summary>
        /// Formats as HH:MM:SS, so 3725 gives 01:02:05; zero and negative inputs give 00:00:00.
        /// </summary>
        public static string GetStringPresentationOfTime(long seconds)
        {
            string resultTime = "00:00:00";
            if (seconds == 0)
            {
                return resultTime;
            }
            
            if (seconds > 0)
            {
                byte hours = (byte)( seconds / 3600);
                // Minutes and seconds are what remains after whole hours, then whole minutes, are
                // taken out.
                byte minutes = (byte) ((seconds - hours * 3600) / 60);
                byte secs = (byte) (seconds - (hours * 3600 + minutes * 60));

                resultTime = GetTimeValue(hours);
                resultTime = resultTime + ':' + GetTimeValue(minutes);
                resultTime = resultTime + ':' + GetTimeValue(secs);
            }

            return resultTime;
        }

        /// <summary>
        /// Pads values below 10 with a leading zero.
        /// </summary>
        private static string GetTimeValue(byte value)
        {
            return value >= 10 ? value.ToString() : "0" + value;
        }
    }
}

/*
 * Implements Q16.16 fixed-point math on plain ints, where One (65536) stands for 1.0 and every
 * routine except ToFloat uses integer operations only. Mul and Div widen to long around a 16-bit
 * shift, and the other routines build on them. Sqrt refines a guess with Newton steps, and Sin and
 * Cos turn a radian angle into a 4096-step index over a 1024-entry quarter-wave table. Asin
 * evaluates a polynomial under a square root, and Atan and Atan2 reduce to Asin. Floor, Ceil and
 * the To conversions drop the fraction bits by arithmetic shift.
 */
using System;
using UnityEngine;

public static class FPMath
{
    /// <summary>
    /// Number of fraction bits: a value v stands for v / 65536, so One is 1 &lt;&lt; 16 and Float05
    /// is 1 &lt;&lt; 15.
    /// </summary>
    public const int Shift = 16;

    /// <summary>
    /// _PIMul2 is 2π in Q16, the step used to lift negative angles. _RPIMul2 is 65536 / (2π), about
    /// 10430.4, truncated; Sin and Cos multiply by it to turn radians into turns.
    /// </summary>
    public const int _PIMul2 = 411774;
    public const int _RPIMul2 = 10430;
    public const int _PIDiv2 = 102944;

    public const int _asinv0 = 2;
    public const int _asinv1 = 9;
    public const int _asinv2 = 21;
    public const int _asinv3 = 54;
    public const int _asinv4 = 402;

    /// <summary>
    /// Named fractions in Q16, truncated: 0.1 × 65536 = 6553.6 gives 6553.
    /// </summary>
    public const int Float01 = 6553;
    public const int Float02 = 13107;
    public const int Float025 = 16384;
    public const int Float03 = 19660;
    public const int Float05 = 32768;
    public const int Zero = 0;
    public const int One = 65536;
    public const int Two = 131072;
    public const int PI = 205887;
    public const int PI2 = 411774;
    public const int PIDiv2 = 102943;
    public const int PIDiv4 = 51471;
    public const int PIDiv8 = 25735;
    public const int PIDiv16 = 12867;
    /// <summary>
    /// Degree and radian factors in Q16: π/180 × 65536 ≈ 1143.8 truncates to 1143, so Mul of 90
    /// degrees (5898240) by it gives 102870, slightly under PIDiv2.
    /// </summary>
    public const int Deg2Rad = 1143;
    public const int Rad2Deg = 3754936;

    public const int Sqrt2 = 92681;

    private static int Mul(int s1, int s2)
    {
        // The product is formed in long so that it cannot overflow before the shift drops the
        // extra 16 fraction bits: 2.0 × 3.0 is 131072 × 196608 >> 16 = 393216 (6.0). The shift
        // rounds toward negative infinity, and the cast cuts any result beyond the int range to 32
        // bits.
        return (int)(((long)s1 * (long)s2) >> Shift);
    }

    private static int Div(int s1, int s2)
    {
        // The dividend is pre-shifted by 16 so that the quotient stays Q16: Div(One, Two) = 2^32 /
        // 131072 = 32768 (0.5). Division truncates toward zero, and a zero divisor returns 0
        // instead of throwing.
        return s2 != 0 ? (int)(((long)s1 << Shift) / s2) : 0;
    }

    private static int Rem(int s1, int s2)
    {
        // Both operands share the same scale, so the raw remainder is already a Q16 value; its
        // sign follows s1, as with the % operator.
        return (int)((long)s1 % s2);
    }

    /// <summary>
    /// The guess (a + 1) / 2 is halved while it is above twice the root, then exactly six Newton
    /// steps follow. For a = 4.0 (262144) the guesses run 163840, 134348, 131111, then 131072 (2.0).
    /// </summary>
    public static int Sqrt(int a)
    {
        if (a == 0) return 0;

        int b = (a + One) >> 1;
        while (b > 1 && (long)b * b > ((long)a << (Shift + 2))) b >>= 1;
        b = (b + Div(a, b)) >> 1;
        b = (b + Div(a, b)) >> 1;
        b = (b + Div(a, b)) >> 1;
        b = (b + Div(a, b)) >> 1;
        b = (b + Div(a, b)) >> 1;
        b = (b + Div(a, b)) >> 1;
        return b;
    }

    /// <summary>
    /// Takes an angle in Q16 radians and returns its sine in Q16.
    /// </summary>
    public static int Sin(int a)
    {
        while (a < 0) a += _PIMul2;
        // Large positive angles need no reduction, because the masks below ignore every bit above
        // bit 11, and those bits count whole turns. This multiply turns radians into Q16 turns:
        // PIDiv2 (102943) × 10430 >> 16 = 16383, about a quarter of 65536.
        a = Mul(a, _RPIMul2);
        // Dropping 4 bits leaves 4096 steps per turn. Bits 0 to 9 index within a quarter, bit 10
        // marks the second quarter of each half, and bit 11 marks the second half. For PIDiv2 this
        // gives 1023, the last table entry.
        a >>= 4;
        // In a second quarter the index is mirrored as 1023 minus the low bits. For PI the value
        // is 2047: bit 10 is set, so the index becomes 1023 − 1023 = 0.
        int result = (a & (1 << Shift + -6)) != 0 ? _sinTable[(1 << Shift + -6) - 1 - (a & ((1 << Shift + -6) - 1))] : _sinTable[a & (((1 << Shift + -6) - 1))];
        // Keeps the value within 16 bits. No table entry reaches 65536, so the result stays just
        // below One.
        result &= (1 << Shift) - 1;
        // Bit 11 set means the angle lies in the second half-turn, where the sine is negative.
        if ((a & (1 << Shift + -5)) != 0) result = -result;
        return result;
    }

    public static int Cos(int a)
    {
        while (a < 0) a += _PIMul2;
        a = Mul(a, _RPIMul2);
        // A quarter turn (Float025, 16384 in Q16 turns) is added before indexing, so Cos(x) reads
        // the table the same way Sin does for x + π/2.
        a += Float025;
        a >>= 4;
        int result = (a & (1 << Shift + -6)) != 0 ? _sinTable[(1 << Shift + -6) - 1 - (a & ((1 << Shift + -6) - 1))] : _sinTable[a & (((1 << Shift + -6) - 1))];
        result &= (1 << Shift) - 1;
        if ((a & (1 << Shift + -5)) != 0) result = -result;
        return result;
    }

    public static int Asin(int v)
    {
        // Expects v within [-One, One]. The sign is removed here and restored at the end, since
        // arcsine is odd.
        int a = Math.Abs(v);
        // The coefficients are stored with 8 fraction bits and shifted up to Q16 in Horner form.
        // The inline 2 and 9 equal _asinv0 and _asinv1.
        int b = Mul(Mul(Mul(Mul(_asinv0 << 8, a) - (_asinv1 << 8), a) + (_asinv2 << 8), a) - (_asinv3 << 8), a) + (_asinv4 << 8);

        // The result is π/2 minus √(1 − |v|) times the polynomial. At v = One the root is 0, so
        // the result is exactly PIDiv2. At v = 0 only the constant term 402 << 8 = 102912 remains
        // and Sqrt(One) is One, so the result is 102943 − 102912 = 31.
        a = PIDiv2 - Mul(Sqrt(One - a), b);
        return v >= 0 ? a : -a;
    }

    public static int Atan(int f)
    {
        // Uses atan(f) = asin(f / √(f² + 1)). Mul(f, f) fits an int only while |f| stays below
        // about 181.0, since 181² ≈ 32768.
        return Asin(Div(f, Sqrt(Mul(f, f) + One)));
    }

    public static int Atan2(int f1, int f2)
    {
        // Arguments are (y, x): f1 is the vertical part and f2 the horizontal one. The origin
        // returns 0.
        if (f1 == 0 && f2 == 0) return 0;
        int f = 0;
        if (f2 > 0)
        {
            f = Atan(Div(f1, f2));
        }
        else if (f2 < 0)
        {
            // In the left half-plane the angle is measured back from PI using the absolute slope.
            // It is negated below when f1 is negative, so results span [-PI, PI].
            f = PI - Atan(Math.Abs(Div(f1, f2)));
            if (f1 < 0) f = -f;
        }
        else
        {
            // When f2 is zero, the angle points straight up or down.
            f = f1 < 0 ? -PIDiv2 : PIDiv2;
        }
        return f;
    }

    public static int Floor(int a)
    {
        // The arithmetic shift returns the integer part rounded toward negative infinity, not a
        // Q16 value: Floor(-32768), which is -0.5, gives -1.
        return a >> Shift;
    }

    public static int Ceil(int a)
    {
        // Adding One − 1 before shifting rounds up: 1.5 (98304) gives 163839 >> 16 = 2, and -0.5
        // (-32768) gives 32767 >> 16 = 0.
        return (a + One - 1) >> Shift;
    }

    public static byte ToByte(int a)
    {
        // Keeps only the low 8 bits of the integer part, so 300.0 becomes 44.
        return (byte)(a >> Shift);
    }

    public static short ToShort(int a)
    {
        // Uses the same shift as ToInt; integer parts outside the short range keep only their low
        // 16 bits.
        return (short)(a >> Shift);
    }

    /// <summary>
    /// Identical to Floor.
    /// </summary>
    public static int ToInt(int a)
    {
        return a >> Shift;
    }

    public static float ToFloat(int a)
    {
        // Divides by 65536, so 98304 becomes 1.5f.
        return a / (float)One;
    }

    /// <summary>
    /// Holds 1024 entries, read only by Sin and Cos through a 10-bit index. The mirroring and sign
    /// steps there reuse these entries for all four quarters of a turn.
    /// </summary>
    private static ushort[] _sinTable =
    {
		    0,    100,    201,    301,    402,    503,    603,    704,    805,    905,   1006,   1106,   1207,   1308,   1408,   1509,
		 1609,   1710,   1811,   1911,   2012,   2112,   2213,   2313,   2414,   2515,   2615,   2716,   2816,   2917,   3017,   3118,
		 3218,   3319,   3419,   3520,   3620,   3721,   3821,   3922,   4022,   4123,   4223,   4323,   4424,   4524,   4625,   4725,
		 4825,   4926,   5026,   5126,   5227,   5327,   5427,   5527,   5628,   5728,   5828,   5928,   6029,   6129,   6229,   6329,
		 6429,   6529,   6630,   6730,   6830,   6930,   7030,   7130,   7230,   7330,   7430,   7530,   7630,   7730,   7830,   7930,
		 8029,   8129,   8229,   8329,   8429,   8529,   8628,   8728,   8828,   8928,   9027,   9127,   9226,   9326,   9426,   9525,
		 9625,   9724,   9824,   9923,  10023,  10122,  10222,  10321,  10420,  10520,  10619,  10718,  10818,  10917,  11016,  11115,
		11214,  11313,  11413,  11512,  11611,  11710,  11809,  11908,  12007,  12106,  12204,  12303,  12402,  12501,  12600,  12698,
		12797,  12896,  12994,  13093,  13192,  13290,  13389,  13487,  13586,  13684,  13782,  13881,  13979,  14077,  14176,  14274,
		14372,  14470,  14568,  14666,  14765,  14863,  14961,  15059,  15156,  15254,  15352,  15450,  15548,  15645,  15743,  15841,
		15938,  16036,  16134,  16231,  16329,  16426,  16523,  16621,  16718,  16815,  16913,  17010,  17107,  17204,  17301,  17398,
		17495,  17592,  17689,  17786,  17883,  17980,  18076,  18173,  18270,  18366,  18463,  18559,  18656,  18752,  18849,  18945,
		19041,  19138,  19234,  19330,  19426,  19522,  19618,  19714,  19810,  19906,  20002,  20098,  20193,  20289,  20385,  20480,
		20576,  20672,  20767,  20862,  20958,  21053,  21148,  21244,  21339,  21434,  21529,  21624,  21719,  21814,  21909,  22004,
		22098,  22193,  22288,  22382,  22477,  22571,  22666,  22760,  22854,  22949,  23043,  23137,  23231,  23325,  23419,  23513,
		23607,  23701,  23795,  23889,  23982,  24076,  24169,  24263,  24356,  24450,  24543,  24636,  24730,  24823,  24916,  25009,
		25102,  25195,  25288,  25380,  25473,  25566,  25659,  25751,  25844,  25936,  26028,  26121,  26213,  26305,  26397,  26489,
		26581,  26673,  26765,  26857,  26949,  27041,  27132,  27224,  27315,  27407,  27498,  27589,  27681,  27772,  27863,  27954,
		28045,  28136,  28227,  28317,  28408,  28499,  28589,  28680,  28770,  28861,  28951,  29041,  29131,  29222,  29312,  29402,
		29491,  29581,  29671,  29761,  29850,  29940,  30029,  30119,  30208,  30297,  30387,  30476,  30565,  30654,  30743,  30831,
		30920,  31009,  31098,  31186,  31275,  31363,  31451,  31539,  31628,  31716,  31804,  31892,  31980,  32067,  32155,  32243,
		32330,  32418,  32505,  32593,  32680,  32767,  32854,  32941,  33028,  33115,  33202,  33288,  33375,  33462,  33548,  33635,
		33721,  33807,  33893,  33979,  34065,  34151,  34237,  34323,  34409,  34494,  34580,  34665,  34751,  34836,  34921,  35006,
		35091,  35176,  35261,  35346,  35430,  35515,  35600,  35684,  35768,  35853,  35937,  36021,  36105,  36189,  36273,  36356,
		36440,  36524,  36607,  36691,  36774,  36857,  36940,  37024,  37106,  37189,  37272,  37355,  37438,  37520,  37603,  37685,
		37767,  37849,  37932,  38014,  38095,  38177,  38259,  38341,  38422,  38504,  38585,  38666,  38748,  38829,  38910,  38991,
		39071,  39152,  39233,  39313,  39394,  39474,  39555,  39635,  39715,  39795,  39875,  39955,  40034,  40114,  40193,  40273,
		40352,  40431,  40511,  40590,  40669,  40747,  40826,  40905,  40983,  41062,  41140,  41219,  41297,  41375,  41453,  41531,
		41608,  41686,  41764,  41841,  41919,  41996,  42073,  42150,  42227,  42304,  42381,  42458,  42534,  42611,  42687,  42763,
		42840,  42916,  42992,  43068,  43143,  43219,  43295,  43370,  43446,  43521,  43596,  43671,  43746,  43821,  43896,  43970,
		44045,  44120,  44194,  44268,  44342,  44416,  44490,  44564,  44638,  44711,  44785,  44858,  44932,  45005,  45078,  45151,
		45224,  45297,  45369,  45442,  45514,  45587,  45659,  45731,  45803,  45875,  45947,  46018,  46090,  46162,  46233,  46304,
		46375,  46446,  46517,  46588,  46659,  46729,  46800,  46870,  46941,  47011,  47081,  47151,  47221,  47290,  47360,  47429,
		47499,  47568,  47637,  47706,  47775,  47844,  47913,  47981,  48050,  48118,  48186,  48255,  48323,  48391,  48458,  48526,
		48594,  48661,  48728,  48796,  48863,  48930,  48997,  49063,  49130,  49197,  49263,  49329,  49396,  49462,  49528,  49593,
		49659,  49725,  49790,  49856,  49921,  49986,  50051,  50116,  50181,  50245,  50310,  50374,  50439,  50503,  50567,  50631,
		50695,  50758,  50822,  50885,  50949,  51012,  51075,  51138,  51201,  51264,  51326,  51389,  51451,  51513,  51576,  51638,
		51700,  51761,  51823,  51885,  51946,  52007,  52068,  52129,  52190,  52251,  52312,  52372,  52433,  52493,  52553,  52613,
		52673,  52733,  52793,  52852,  52912,  52971,  53030,  53089,  53148,  53207,  53266,  53324,  53383,  53441,  53499,  53557,
		53615,  53673,  53731,  53788,  53846,  53903,  53960,  54017,  54074,  54131,  54188,  54244,  54300,  54357,  54413,  54469,
		54525,  54581,  54636,  54692,  54747,  54802,  54857,  54912,  54967,  55022,  55077,  55131,  55185,  55240,  55294,  55348,
		55401,  55455,  55509,  55562,  55615,  55669,  55722,  55774,  55827,  55880,  55932,  55985,  56037,  56089,  56141,  56193,
		56245,  56296,  56348,  56399,  56450,  56501,  56552,  56603,  56654,  56704,  56754,  56805,  56855,  56905,  56955,  57004,
		57054,  57103,  57153,  57202,  57251,  57300,  57349,  57397,  57446,  57494,  57542,  57590,  57638,  57686,  57734,  57781,
		57829,  57876,  57923,  57970,  58017,  58064,  58110,  58157,  58203,  58249,  58295,  58341,  58387,  58433,  58478,  58524,
		58569,  58614,  58659,  58704,  58748,  58793,  58837,  58881,  58925,  58969,  59013,  59057,  59101,  59144,  59187,  59230,
		59273,  59316,  59359,  59401,  59444,  59486,  59528,  59570,  59612,  59654,  59696,  59737,  59778,  59819,  59861,  59901,
		59942,  59983,  60023,  60064,  60104,  60144,  60184,  60223,  60263,  60302,  60342,  60381,  60420,  60459,  60498,  60536,
		60575,  60613,  60651,  60689,  60727,  60765,  60803,  60840,  60877,  60915,  60952,  60989,  61025,  61062,  61098,  61135,
		61171,  61207,  61243,  61279,  61314,  61350,  61385,  61420,  61455,  61490,  61525,  61559,  61594,  61628,  61662,  61696,
		61730,  61764,  61797,  61831,  61864,  61897,  61930,  61963,  61996,  62028,  62061,  62093,  62125,  62157,  62189,  62220,
		62252,  62283,  62315,  62346,  62377,  62407,  62438,  62468,  62499,  62529,  62559,  62589,  62619,  62648,  62678,  62707,
		62736,  62765,  62794,  62823,  62851,  62880,  62908,  62936,  62964,  62992,  63020,  63047,  63075,  63102,  63129,  63156,
		63183,  63209,  63236,  63262,  63288,  63314,  63340,  63366,  63392,  63417,  63442,  63468,  63493,  63517,  63542,  63567,
		63591,  63615,  63639,  63663,  63687,  63711,  63734,  63758,  63781,  63804,  63827,  63850,  63872,  63895,  63917,  63939,
		63961,  63983,  64005,  64026,  64047,  64069,  64090,  64111,  64132,  64152,  64173,  64193,  64213,  64233,  64253,  64273,
		64292,  64312,  64331,  64350,  64369,  64388,  64407,  64425,  64444,  64462,  64480,  64498,  64515,  64533,  64550,  64568,
		64585,  64602,  64619,  64635,  64652,  64668,  64685,  64701,  64717,  64732,  64748,  64763,  64779,  64794,  64809,  64824,
		64839,  64853,  64867,  64882,  64896,  64910,  64924,  64937,  64951,  64964,  64977,  64990,  65003,  65016,  65028,  65041,
		65053,  65065,  65077,  65089,  65100,  65112,  65123,  65134,  65145,  65156,  65167,  65178,  65188,  65198,  65208,  65218,
		65228,  65238,  65247,  65257,  65266,  65275,  65284,  65292,  65301,  65309,  65318,  65326,  65334,  65341,  65349,  65357,
		65364,  65371,  65378,  65385,  65392,  65398,  65405,  65411,  65417,  65423,  65429,  65434,  65440,  65445,  65450,  65455,
		65460,  65465,  65470,  65474,  65478,  65482,  65486,  65490,  65494,  65497,  65500,  65504,  65507,  65509,  65512,  65515,
		65517,  65519,  65521,  65523,  65525,  65527,  65528,  65530,  65531,  65532,  65533,  65533,  65534,  65534,  65534,  65534
	};
}

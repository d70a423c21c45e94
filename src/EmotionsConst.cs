/*
 * Maps an emotion id from 1 to 6 to the resource path of its prefab; any other id gets an empty
 * string rather than an exception.
 */
using System.Collections.Generic;

public static class EmotionsConst
{
    private static Dictionary<byte, string> _emotions = new Dictionary<byte, string>
    {
        {1, "Emotions/smile_human_cannonball 1"},
        {2, "Emotions/smile_angry_proffesor"},
        {3, "Emotions/smile_thanx_aborigine"},
        {4, "Emotions/smile_goodgame_choris"},
        {5, "Emotions/smile_cry_clown"},
        {6, "Emotions/smile_chieff"}
    };

    public static string GetEmotionPrefabPathById(byte id)
    {
        if (_emotions.ContainsKey(id))
            return _emotions[id];
        else return string.Empty;
    }
}

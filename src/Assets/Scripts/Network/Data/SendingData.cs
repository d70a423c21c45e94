/*
 * Pairs an outgoing message's bytes with a flag saying whether an answer is awaited; the flag
 * defaults to false.
 */
namespace Assets.Scripts.Network.Data
{
    public struct SendingData
    {
        public byte[] Message;
        public bool WaitForAnswer;

        public SendingData(byte[] message, bool waitForAnswer = false)
        {
            Message = message;
            WaitForAnswer = waitForAnswer;
        }
    }
}

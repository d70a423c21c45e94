/*
 * Carries a card event type to Changed listeners; the position constructor marks the event as a
 * drop at a map cell, while the type-only one leaves IsDropped false and both coordinates 0.
 */
using System;

namespace Assets.Scripts.UI_new.InBattle.Cards
{
    public class CardControllerEventArgs:EventArgs
    {
        public CardControllerEventArgs(CardControllerEventType eventType, byte posX, byte posY)
        {
            EventType = eventType;
            PosX = posX;
            PosY = posY;
            IsDropped = true;
        }

        public CardControllerEventArgs(CardControllerEventType eventType)
        {
            EventType = eventType;
        }

        public CardControllerEventType EventType { get; private set; }

        public bool IsDropped { get; private set; }

        public byte PosX { get; private set; }

        public byte PosY { get; private set; }
    }
}

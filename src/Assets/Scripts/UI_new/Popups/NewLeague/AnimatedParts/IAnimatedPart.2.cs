/*
 * Declares a part that has a type tag, an Open call and an Opened event.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts
{
    public interface IAnimatedPart
    {
        event EventHandler<AnimatedPartEventArgs> Opened;

        AnimatedPartTypeEnum AnimatedPartType { get; }

        void Open();
    }
}

/*
 * Init returns void, so completion is reported through the InitCompleted event.
 */
using System;

namespace Assets.Scripts.Boot
{
    public interface IInitializable
    {
        event EventHandler InitCompleted;
        void Init();        
    }
}

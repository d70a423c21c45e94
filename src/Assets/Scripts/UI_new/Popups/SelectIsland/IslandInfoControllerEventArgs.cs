/*
 * Carries what happened to an island page, Activated or Selected, together with the page itself,
 * so a single Changed handler can tell the pages apart.
 */
using System;

namespace Assets.Scripts.UI_new.Popups.SelectIsland
{
  public class IslandInfoControllerEventArgs : EventArgs
  {
    private IslandInfoControllerEventTypeEnum _eventtype;
    private IslandInfoController _island;

    public IslandInfoControllerEventArgs(IslandInfoControllerEventTypeEnum eventType, IslandInfoController island)
    {
      _eventtype = eventType;
      _island = island;
    }

    public IslandInfoControllerEventTypeEnum EventType => _eventtype;

    public IslandInfoController Island => _island;
  }
}

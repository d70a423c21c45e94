using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.TweenWrap
{
    public static class MarkerRegistry
    {
        /// <summary>
        /// Both dictionaries hold the same markers, keyed by registered name and by id.
        /// </summary>
        private static Dictionary<string, Marker> _markersByName = new Dictionary<string, Marker>(_constCapacity);
        private static Dictionary<uint, Marker> _markersById = new Dictionary<uint, Marker>(_constCapacity);
        /// <summary>
        /// Starts at zero, so the first id handed out is 1.
        /// </summary>
        private static uint _idCounter;


        /// <summary>
        /// Being a const, this is fixed at compile time, so the field initializers above can use it
        /// even though it is declared later.
        /// </summary>
        private const int _constCapacity = 64;


        public static List<Marker> markerList { get { return null; } }


        public static uint CreateId() => ++_idCounter;


        /// <summary>
        /// Create a temporary marker, usefull in runtime-created new objects.
        /// </summary>
        public static bool RegisterOrphanMarker(string name)
        {
            // Setting IsOrphan lets the marker pass the GameObject check in RegisterMarker.
            var m = new Marker();
            m.Name = name;
            m.IsOrphan = true;
            return RegisterMarker(m);
        }



        public static bool RegisterMarker(Marker marker)
        {
            if (marker == null) return RegistrationError("Marker is null.");
            if (marker.GameObject == null && !marker.IsOrphan) return RegistrationError("Game object is missing. Marker name: " + (!string.IsNullOrEmpty(marker.Name) ? marker.Name : "<empty>"));
            if (string.IsNullOrEmpty(marker.Name))
            {
                var msg = marker.IsOrphan ? "Name not specified for orphan marker." : "Name not specified. Gameobject: " + marker.GameObject.name;
                return RegistrationError(msg);
            }

            // если имя и id регистрации маркера совпадают полностью с именем и id в реестре - ничего не меняем
            if (_markersByName.TryGetValue(marker.Name, out var orig))
            {
                // The same object is already registered under this name, so nothing changes. A
                // different holder is evicted, so the last registration of a name wins; for
                // example, if B registers "btn" while A holds it, A is removed from both
                // dictionaries.
                if (orig == marker) return true;
                Internal_RemoveMarker(orig);
            }

            // маркер с таким же id в реестре, но с другим именем
            if (_markersById.TryGetValue(marker.RegId, out orig) && orig.RegName != marker.Name) Internal_RemoveMarker(orig);

            // Dictionary.Add throws on an existing key, which is why the evictions above run
            // first.
            Internal_AddMarker(marker); // новый маркер - либо с уже существующего маркера, но с другим именем/id
            return true;
        }


        /// <summary>
        /// Logs the reason and returns false, which RegisterMarker passes straight to its caller.
        /// </summary>
        private static bool RegistrationError(string msg)
        {
            Debug.LogError("Can't RegisterMarker: " + msg);
            return false;
        }


        public static void ForgetMarker(Marker marker)
        {
            if (marker == null) return;
            Internal_RemoveMarker(marker);
        }


        public static void ForgetMarker(string name)
        {
            // An unknown or empty name yields null, which ForgetMarker ignores.
            ForgetMarker(GetMarker(name));
        }


        private static void Internal_RemoveMarker(Marker marker)
        {
            if (marker == null) return;
            // A null RegName means the marker was never added. Each removal checks identity, so an
            // entry now held by another marker survives.
            if (marker.RegName != null && _markersByName.TryGetValue(marker.RegName, out var byName) && byName == marker) _markersByName.Remove(marker.RegName);
            if (_markersById.TryGetValue(marker.RegId, out var byId) && byId == marker) _markersById.Remove(marker.RegId);
        }


        private static void Internal_AddMarker(Marker marker)
        {
            // Recording the key here lets a later rename still find and remove this entry.
            marker.RegName = marker.Name;
            _markersByName.Add(marker.Name, marker);
            _markersById.Add(marker.RegId, marker);
        }


        public static Marker GetMarker(string name)
        {
            // A null or empty name, and a name not found, both return null.
            if (string.IsNullOrEmpty(name)) return null;
            _markersByName.TryGetValue(name, out var value);
            return value;
        }
    }
}

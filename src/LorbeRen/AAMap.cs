/*
 * Converts logical map coordinates (cells along x and y, plus altitude z) into Unity positions and
 * applies them to objects. Each axis is scaled by its cell size, and the scaled altitude is added
 * to y, so higher objects appear higher on screen. When AASettings.invertXY is set, x and y are
 * mirrored across the map before scaling. SetObjectLogicalPosition runs the same conversion and
 * then either pins the object under an island pivot or places it relative to the shared pivot. It
 * also writes a sorting order computed from the logical position.
 */
using UnityEngine;

namespace LorbeRen {

    public class AAMap {

        /// <summary>Cell size.</summary>
        public const float CellSizeX = 0.55f;
        public const float CellSizeY = 0.44f;
        public const float CellSizeA = 0.33f;
        public static Vector2 CellSize = new Vector2(CellSizeX, CellSizeY);
        public static Vector3 CellSize3D = new Vector3(CellSizeX, CellSizeY, CellSizeA);
        public const float CellAspect = CellSizeX / CellSizeY;
        public static Vector3 WorldToLogicalScale = new Vector3(1f / CellSizeX, 1f / CellSizeY, 1f / CellSizeA); // per world unit: 1.8181 cells X, 2.2727 Y, 3.0303 Z.

        public const float MapSizeX = 18f;
        public const float MapSizeY = 32f;
        public const float MapSizeA = 28f;
        public static Vector2 MapSize2D = new Vector2(MapSizeX, MapSizeY);
        public static Vector3 MapSize3D = new Vector3(MapSizeX, MapSizeY, MapSizeA);
        /// <summary>
        /// These are precomputed lengths: sqrt(18² + 32²) = sqrt(1348) ≈ 36.715 and sqrt(18² + 32²
        /// + 28²) = sqrt(2132) ≈ 46.174. They do not follow the size constants, so they must be
        /// recalculated by hand if a map size changes.
        /// </summary>
        public const float MapDiagonal2D = 36.71512f;
        public const float MapDiagonal3D = 46.17359f;

        public static Vector3 LogicalPositionToOrderMultiplier = new Vector3(2, 72, 72 * 8);

        #region public

        /// <summary>
        /// Clamps each axis into the inclusive range [0, map size]. A coordinate exactly at the map
        /// size is kept as it is.
        /// </summary>
        public static Vector3 ClampToMap(Vector3 logicalPosition) {
            return new Vector3(
                Mathf.Clamp(logicalPosition.x, 0f, MapSizeX),
                Mathf.Clamp(logicalPosition.y, 0f, MapSizeY),
                Mathf.Clamp(logicalPosition.z, 0f, MapSizeA)
            );
        }

        public static Vector3 LogicalToIslandsPosition(Vector3 logicalPosition) {

            Vector3 islandsPosition = logicalPosition;

            if (AASettings.invertXY) {
                islandsPosition.x = MapSizeX - islandsPosition.x;
                islandsPosition.y = MapSizeY - islandsPosition.y;
            }

            // Example without inversion: logical (2, 4, 1) scales to (1.1, 1.76, 0.33). Adding z
            // to y then gives (1.1, 2.09, 0.33). The z value stays in the result.
            islandsPosition.Scale(CellSize3D);
            islandsPosition.y += islandsPosition.z;

            return islandsPosition;
        }

        public static Vector3 LogicalToWorldPosition(Vector3 logicalPosition) {
            // The result is a world position only by way of bothIslandsPivot's transform, so
            // moving or scaling that pivot moves every converted point.
            return AASettings.bothIslandsPivot.TransformPoint(LogicalToIslandsPosition(logicalPosition));
        }

        public static void SetObjectLogicalPosition(IPositionable obj, Vector3 newLogicalPosition, bool pinToIsland = false) {

            // Mirroring happens first, so the island choice below tests the mirrored y.
            if (AASettings.invertXY) {
                newLogicalPosition.x = MapSizeX - newLogicalPosition.x;
                newLogicalPosition.y = MapSizeY - newLogicalPosition.y;
            }

            Vector3 localPosition = newLogicalPosition;

            if (pinToIsland) {
                Transform targetIsland;
                // Rows from 16 upward (half of MapSizeY) belong to the upper island and are
                // shifted down by 16, so they are local to its pivot. Example: y = 20 becomes 4,
                // which scales to 1.76 before altitude is added.
                if (localPosition.y >= 16f) { // to upper island
                    localPosition.y -= 16f;
                    targetIsland     = AASettings.upperIslandPivot;
                }
                else {
                    targetIsland     = AASettings.lowerIslandPivot;
                }

                localPosition.Scale(CellSize3D);
                localPosition.y += localPosition.z;

                // Passing false keeps the local values, so the localPosition written next is taken
                // directly in island space.
                obj.transform.SetParent(targetIsland, false);
                obj.transform.localPosition = localPosition;
            } else {
                localPosition.Scale(CellSize3D);
                localPosition.y += localPosition.z;

                Transform currentParent = obj.transform.parent;
                if (currentParent == null) {
                    obj.transform.SetParent(AASettings.bothIslandsPivot, false);
                    obj.transform.localPosition = localPosition;
                } else if (currentParent == AASettings.bothIslandsPivot) {
                    obj.transform.localPosition = localPosition;
                } else {
                    // An object under some other parent is not reparented. Its world position is
                    // computed through bothIslandsPivot, so it lands on the same spot as a child
                    // of that pivot would.
                    obj.transform.position = AASettings.bothIslandsPivot.TransformPoint(localPosition);
                }
            }
            // The sorting order uses the possibly mirrored position but not the 16-row island
            // shift, because that shift was applied only to the localPosition copy.
            obj.sortingOrder = AASettings.LogicalPositionToSortingOrder(newLogicalPosition, false);
        }

        #endregion //public
    }
}

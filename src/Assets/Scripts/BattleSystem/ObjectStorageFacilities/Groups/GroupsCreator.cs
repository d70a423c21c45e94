/*
 * Places a group of game objects around an anchor point. SetAvailablePositions takes the spacing
 * radius from the first object and a side sign from Multiplier. SetPositionsOfObjects then either
 * snaps a single building to its grid cell, or moves the anchor to the cell centre and lays one to
 * six units out in a fixed formation. The sign mirrors that formation's offsets for the opposing
 * side. Every placement goes through SetPosition with the preview flag passed along.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Mathfp;
using Assets.Scripts.Shared;
using Assets.Scripts.Logic.Shared;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Groups {
	public static class GroupsCreator {

		/// <summary>
		/// An empty list does nothing; otherwise only objects[0]'s radius is read, so every member
		/// is spaced as if it shared that radius.
		/// </summary>
		public static void SetAvailablePositions(FixedPointVector2 position, LogicPlayerType player, List<GameObjectBase> objects, 
					bool isPreview = false, bool dontCenterInsideCell = false) {
			if (objects.Count > 0) {
				var radius = objects[0].LogicalObject.GetRadius();
				var multiplier = Multiplier(player);

				SetPositionsOfObjects(position, radius, multiplier, objects, isPreview, dontCenterInsideCell);
			}
		}

		private static void SetPositionsOfObjects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, 
					bool isPreview = false, bool dontCenterInsideCell = false) {
			// Only the first object's type is checked: if it is a building, just that object is
			// placed and any others in the list are left as they were.
			if (objects[0].LogicalObject.GetObjectType() == GameObjectTypeEnum.Building) {
				SetPositionOfBuilding(position, multiplier, objects[0], isPreview);
				return;
			}

			// Moves the anchor half a unit on each axis to the middle of the cell, e.g. (3, 7)
			// becomes (3.5, 7.5); buildings returned earlier and do their own snapping.
			if (!dontCenterInsideCell) {
				position.X += FixedPoint.Float05;
				position.Y += FixedPoint.Float05;
			}

			switch (objects.Count) {
				case 1:
					SetPositionsOf1Object(position, objects, isPreview);
					break;
				case 2:
					SetPositionsOf2Objects(position, radius, multiplier, objects, isPreview);
					break;
				case 3:
					SetPositionsOf3Objects(position, radius, multiplier, objects, isPreview);
					break;
				case 4:
					SetPositionsOf4Objects(position, radius, multiplier, objects, isPreview);
					break;
				case 5:
					SetPositionsOf5Objects(position, radius, multiplier, objects, isPreview);
					break;
				case 6:
					SetPositionsOf6Objects(position, radius, multiplier, objects, isPreview);
					break;
				// Lists of more than six non-building objects get no positions at all.
				default:
					break;
			}

		}

		/// <summary>
		/// Returns 1 for the local player's side and -1 for the other side, and
		/// InvertedLogicCoordinates swaps both results. This lets one formation layout be mirrored
		/// for the opposing player.
		/// </summary>
		public static short Multiplier(LogicPlayerType playerType) { 
			if (GameCore.Instance.BattleManager.PlayerType == playerType) {
				return GameCore.Instance.BattleManager.InvertedLogicCoordinates ? (short)-1 : (short)1;
			} else {
				return GameCore.Instance.BattleManager.InvertedLogicCoordinates ? (short)1 : (short)-1;
			}
		}

		private static void SetPositionOfBuilding(FixedPointVector2 position, short multiplier, GameObjectBase building, bool isPreview = false) {
			// Floors to the cell corner, then odd deploy sizes move to the cell centre: size 3 at
			// (4.7, 2.2) ends at (4.5, 2.5), while size 2 stays at (4, 2).
			position.X = position.X.Floor();
			position.Y = position.Y.Floor();

			if (building.LogicalObject.GetDeploySize() % 2 != 0) {
				position.X += FixedPoint.Float05;
				position.Y += FixedPoint.Float05;
			}

			building.LogicalObject.SetPosition(position, false, isPreview);
		}

		private static void SetPositionsOf1Object(FixedPointVector2 position, List<GameObjectBase> objects, bool isPreview = false) {
			objects[0].LogicalObject.SetPosition(position, false, isPreview);
		}

		private static void SetPositionsOf2Objects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, bool isPreview = false) {
			// The offset is the radius plus a 0.1 margin, signed by side. With radius 0.5 and
			// multiplier 1 the pair sits at X−0.6 and X+0.6, centres 1.2 apart with a 0.2 gap;
			// with -1 the two swap sides.
			radius = (radius + FixedPoint.Float01) * multiplier;

			objects[0].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius, position.Y), false, isPreview);
			objects[1].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius, position.Y), false, isPreview);
		}

		private static void SetPositionsOf3Objects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, bool isPreview = false) {
			radius = (radius + FixedPoint.Float01) * multiplier;

			// Two objects side by side on the Y−radius row and the third centred on the Y+radius
			// row, forming a triangle.
			objects[0].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius, position.Y - radius), false, isPreview);
			objects[1].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius, position.Y - radius), false, isPreview);
			objects[2].LogicalObject.SetPosition(new FixedPointVector2(position.X, position.Y + radius), false, isPreview);
		}

		private static void SetPositionsOf4Objects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, bool isPreview = false) {
			radius = (radius + FixedPoint.Float01) * multiplier;

			// A 2×2 square with each object one offset from the anchor on both axes.
			objects[0].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius, position.Y - radius), false, isPreview);
			objects[1].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius, position.Y - radius), false, isPreview);
			objects[2].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius, position.Y + radius), false, isPreview);
			objects[3].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius, position.Y + radius), false, isPreview);
		}

		private static void SetPositionsOf5Objects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, bool isPreview = false) {
			radius = (radius + FixedPoint.Float01) * multiplier;
			// The second row puts three objects at −2r, 0 and +2r, each 2r apart like the ±r pair
			// in the first row; radius2 inherits the side sign from radius.
			FixedPoint radius2 = (radius * 2);

			objects[0].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius, position.Y - radius), false, isPreview);
			objects[1].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius, position.Y - radius), false, isPreview);
			objects[2].LogicalObject.SetPosition(new FixedPointVector2(position.X, position.Y + radius), false, isPreview);
			objects[3].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius2, position.Y + radius), false, isPreview);
			objects[4].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius2, position.Y + radius), false, isPreview);
		}

		private static void SetPositionsOf6Objects(FixedPointVector2 position, FixedPoint radius, short multiplier, List<GameObjectBase> objects, bool isPreview = false) {
			radius = (radius + FixedPoint.Float01) * multiplier;
			FixedPoint radius2 = (radius * 2);

			// Two rows of three at X−2r, X and X+2r, but the index order differs: the first row
			// goes centre, +2r, −2r and the second centre, −2r, +2r.
			objects[0].LogicalObject.SetPosition(new FixedPointVector2(position.X, position.Y - radius), false, isPreview);
			objects[1].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius2, position.Y - radius), false, isPreview);
			objects[2].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius2, position.Y - radius), false, isPreview);
			objects[3].LogicalObject.SetPosition(new FixedPointVector2(position.X, position.Y + radius), false, isPreview);
			objects[4].LogicalObject.SetPosition(new FixedPointVector2(position.X - radius2, position.Y + radius), false, isPreview);
			objects[5].LogicalObject.SetPosition(new FixedPointVector2(position.X + radius2, position.Y + radius), false, isPreview);
		}
	}
}

/*
 * Turns an entity about a fixed center point. Each new Angle is passed to Body.TSRPToTSR along
 * with Center, a unit scale, a mid pivot and the current size. The origin and rotation it returns
 * are written back to the entity's appearance, and the size is left as it was.
 */
using HOGFramework.model;
using FlatFramework;
using UnityEngine;

namespace HOGFramework {
	public class CenterRotatedEntity {
		private Entity entity;
		public Vector2 Center;
		private float angle;

		public CenterRotatedEntity() {
			angle = 0;
		}

		public CenterRotatedEntity(Entity entity) {
			Entity = entity;
            angle = entity.LocationAppearence.Rotation;
		}

		public Entity Entity {
			get {
				return entity;
			}
			set {
				entity = value;
				Center = entity.LocationAppearence.Bounds.Center;
			}
		}

		public float Angle {
			get {
				return angle;
			}
			set {
				if (angle == value) {
					return;
				}
				// C# remainder keeps the sign, so 370 becomes 10 and -30 stays -30.
				angle = value % 360;
				Update ();
			}
		}

		public void Update() {
			Vector2 origin;
			Vector2 size;
			float rotation;
			Body.TSRPToTSR(Center, Vector2.one, Angle, new Vector2(0.5f, 0.5f), Entity.LocationAppearence.Bounds.Size, out origin, out size, out rotation);
			Entity.LocationAppearence.Bounds = FlatBounds.OriginSize (origin, Entity.LocationAppearence.Bounds.Size);
			Entity.LocationAppearence.Rotation = rotation;
		}
	}
}

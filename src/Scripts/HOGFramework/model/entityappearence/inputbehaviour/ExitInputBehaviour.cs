/*
 * Input behaviour that stores a cursor direction, read and written as the enum name, plus a helper
 * that maps an angle in degrees to one of the four directions.
 */
using System;
using LitJson;

namespace HOGFramework.model.entity.inputbehaviour
{
    public class ExitInputBehaviour : InputBehaviour
    {
        public enum Direction
        {
            Up,
            Down,
            Left,
            Right,
        }

        /// <summary>
        /// Wraps the angle once by 360 in each direction, then tests quarters around the axes.
        /// Boundaries go to the earlier test, so exactly 45 gives Right and 135 gives Up. For
        /// example, -30 becomes 330 and gives Right, and 100 gives Up. The final return is reached
        /// only when no comparison holds, as with NaN.
        /// </summary>
        public static Direction AngleToDirection(float angleInDeg)
        {
            if (angleInDeg < 0) angleInDeg += 360.0f;
            if (angleInDeg > 360) angleInDeg -= 360.0f;

            // NOTE: Not very smart method, but simple
            if (angleInDeg <= 45.0f || angleInDeg >= 315.0f) return Direction.Right;
            if (angleInDeg >= 45.0f && angleInDeg <= 135.0f) return Direction.Up;
            if (angleInDeg >= 135.0f && angleInDeg <= 225.0f) return Direction.Left;
            if (angleInDeg >= 225.0f && angleInDeg <= 315.0f) return Direction.Down;

            return Direction.Down;
        }

        public Direction CursorDirection;

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);

            // Enum.Parse here is case-sensitive, so the key must be exactly Up, Down, Left or
            // Right, and anything else throws. SaveToJson writes the same names, so the value
            // round-trips.
            this.CursorDirection = (Direction)Enum.Parse(typeof(Direction), data["CursorDirection"].ToString());
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            
            data["CursorDirection"] = this.CursorDirection.ToString();

            return data;
        }
    }
}

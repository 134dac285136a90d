/*
 * Describes a hint as a message, any number of positions and an ExhaustHint flag. Each position is
 * either a fixed 2D point or an entity. The constructors differ only in whether they take one
 * position, several or none, and whether the flag is given; where it is not, it defaults to true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOGFramework.model
{
    public class Hint
    {
        public string Message;
        public bool ExhaustHint;

        /// <summary>
        /// Empty base so a hint can mix VectorPosition and EntityPosition items in one list;
        /// callers tell them apart by type.
        /// </summary>
        public abstract class Position {}

        public class VectorPosition : Position
        {
            public readonly Vector2 Position;
            public VectorPosition(Vector2 position)
            {
                this.Position = position;
            }
        }

        public class EntityPosition : Position
        {
            public readonly Entity Entity;
            public EntityPosition(Entity entity)
            {
                this.Entity = entity;
            }
        }

        /// <summary>
        /// The list reference is fixed but its contents are not; every constructor fills it, the
        /// message-only one leaving it empty.
        /// </summary>
        public readonly List<Position> Positions = new List<Position>();

        public Hint(string message, IEnumerable<Position> positions, bool exhaustHint)
        {
            this.Message = message;
            this.ExhaustHint = exhaustHint;
            this.Positions.AddRange(positions);
        }
        
        public Hint(string message, IEnumerable<Position> positions)
        {
            this.Message = message;
            this.ExhaustHint = true;
            this.Positions.AddRange(positions);
        }

        /// <summary>
        /// Wraps the single position in an array so it goes through the same AddRange as the list
        /// overloads.
        /// </summary>
        public Hint(string message, Position position, bool exhaustHint)
        {
            this.Message = message;
            this.ExhaustHint = exhaustHint;
            this.Positions.AddRange(new[] {position});
        }

        public Hint(string message, Position position)
        {
            this.Message = message;
            this.ExhaustHint = true;
            this.Positions.AddRange(new[] {position});
        }

        public Hint(string message)
        {
            this.Message = message;
            this.ExhaustHint = true;
            this.Positions.AddRange(new Position[] {});
        }
    }
}

/*
 * Holds a lightning's editable direction set, starting direction and rotation sense. The copy
 * constructor duplicates the list, so edits to a copy leave the source list unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Directions = Game.Utils.Direction;

namespace Game.Scripts.LightningMechanic
{
    public class LightningData
    {
        public List<Directions> UsedDirections { get; set; } =
            new List<Directions>{Directions.UpRight,Directions.Right,Directions.DownRight,Directions.DownLeft, Directions.Left,Directions.UpLeft};
        
        public Directions StartingDirection { get; set; } = Directions.UpRight;
        public bool ClockwiseRotation { get; set; } = true;

        public LightningData()
        {
            
        }
        
        public LightningData(LightningData other)
        {
            this.UsedDirections = other.UsedDirections.ToList();
            this.StartingDirection = other.StartingDirection;
            this.ClockwiseRotation = other.ClockwiseRotation;
        }
        public void ApplyUsedDirection(bool isChecked, Directions direction)
        {
            // Removing first means checking a direction that is already present does not add it
            // twice; unchecking simply drops it.
            UsedDirections.Remove(direction);
            if (isChecked)
            {
                UsedDirections.Add(direction);
            }

            // Sorting keeps the list in enum order, whatever order the toggles arrived in.
            UsedDirections.Sort();
        }

        public void StartingCheck(bool isChecked, Directions direction)
        {
            // Unchecking leaves StartingDirection as it was; only a checked direction replaces it.
            if (isChecked)
            {
                StartingDirection = direction;
            }
        }
    }
}

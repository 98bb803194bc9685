/*
 * Holds a single Data value and raises events so listeners learn when the component is created and
 * whenever the value is assigned.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using System;
using static Ixtarex.Engine.Component;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/MagicBookDataContainer")]
    public class DataContainer : Component, IFastAccess
    {
        Data data;

        public Data Data
        {
            get => data;
            // Every assignment raises DataChanged, even when the new value equals the old one.
            set
            {
                data = value;
                DataChanged?.Invoke(this, new EventArgs());
            }
        }

        protected override void OnCreate()
        {
            ComponentCreated?.Invoke(this, new EventArgs());
        }

        [Scriptable]
        public event EventHandler ComponentCreated;

        [Scriptable]
        public event EventHandler DataChanged;
    }
}

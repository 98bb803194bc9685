/*
 * Turns a tile into a switch for a list of magnetic fields. A hit flips the on/off meshes at once.
 * The fields switch when the move ends, or straight away for explosive boosters and skills. Within
 * one turn only the first normal hit counts: it sets switchedThisTurn and subscribes to
 * OnMoveEnded, which resets the flag, unsubscribes and toggles every field. Destroying the switch
 * destroys its fields.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Scripts
{
    [Component("Scripts/MagneticSwitch")]
    public class MagneticSwitch : Component, IHittable
    {
        private GameLogic gameLogic;
        /// <summary>
        /// Blocks further deferred switches until OnMoveEnded clears it.
        /// </summary>
        private bool switchedThisTurn = false;

        public List<MagneticField> magneticFields { get; set; } = new List<MagneticField>();

        private GameObject MeshOn { get; set; }
        private GameObject MeshOff { get; set; }

        private Tile Tile { get; set; }

        /// <summary>
        /// Write-only: any assigned value, true or false, just toggles the meshes.
        /// </summary>
        public bool TurnSwitch { set => SwitchMesh(); }

        protected override void OnCreate()
        {
            MeshOn = GameObject.FindObject("MeshOn");
            MeshOff = GameObject.FindObject("MeshOff");

            if (MeshOff != null && MeshOn != null)
            {
                // Sets the off mesh opposite to the on mesh so that only one is shown.
                MeshOff.Enabled = !MeshOn.Enabled;
            }
        }

        public override void OnStart()
        {
            gameLogic = World.GetGlobalComponent<GameLogic>();
            Tile = GetComponent<Tile>();
            Tile.MeshObj = MeshOn.Enabled ? MeshOn : MeshOff;
        }

        public override void OnStop()
        {
            gameLogic.OnMoveEnded -= OnMoveEnded;
        }

        protected override void OnDestroy()
        {
            foreach (var field in magneticFields)
            {
                field?.HandleDestroy();
            }
        }

        public void Hit(ClusterProviderType providerType)
        {
            if (IsImmediateSwitch(providerType))
            {
                // Toggles the fields now; a normal hit pending this turn is used up here instead
                // of at move end.
                OnMoveEnded();
                SwitchMesh();
            }
            else if (switchedThisTurn == false)
            {
                switchedThisTurn = true;
                gameLogic.OnMoveEnded += OnMoveEnded;
                SwitchMesh();
            }
        }

        private bool IsImmediateSwitch(ClusterProviderType providerType)
        {
            return providerType == ClusterProviderType.ExplosiveBooster || providerType == ClusterProviderType.Skill;
        }

        private void OnMoveEnded()
        {
            switchedThisTurn = false;
            gameLogic.OnMoveEnded -= OnMoveEnded;

            foreach (var field in magneticFields)
            {
                field.Switch();
            }
        }

        public void SwitchMesh()
        {
            MeshOn.Enabled = !MeshOn.Enabled;
            MeshOff.Enabled = !MeshOff.Enabled;
            Tile.MeshObj = MeshOn.Enabled ? MeshOn : MeshOff;
        }

        public void DestroyFields()
        {
            // Turns each field off before destroying it, so its tiles are released first.
            magneticFields.ForEach(mf => { mf.HandleOff(); mf.GameObject.Destroy(); });
            magneticFields.Clear();
        }
    }
}

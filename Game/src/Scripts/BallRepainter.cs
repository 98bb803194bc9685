/*
 * Repaints balls on the level to one chosen color. FindBalls picks up to TargetBallCount balls at
 * random from the level's replaceable balls whose tag differs from that color's tag. ReserveBalls
 * can then lock those balls, and PaintBalls replaces each one with a freshly spawned tile of the
 * chosen color. Setting BallColor is what fills in the tag name and the new item data, so it has
 * to happen before FindBalls or PaintBalls.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class BallRepainter
    {
        private BallColorUtils.BallColor targetBallColor;
        public BallColorUtils.BallColor BallColor
        {
            get => targetBallColor;
            set
            {
                // The tag name must be set before the item data lookup, because
                // InitNewTileItemData searches the item table by TargetBallTagName.
                targetBallColor = value;
                InitTargetBallTagName();
                InitNewTileItemData();
            }
        }
        public List<Tile> TargetBalls { get; private set; } = new List<Tile>();
        public uint TargetBallCount { get; set; }

        public ItemData NewBallItemData { get; private set; }
        public string TargetBallTagName { get; private set; }

        private World World => GameApplication.Instance.World;
        private Level Level => World.GetGlobalComponent<Level>();

        public void FindBalls()
        {
            TargetBalls.Clear();
            List<Tile> replaceableBalls = GetReplaceableBalls();


            // This caps the number of picks at what is available. For example, a TargetBallCount
            // of 5 with 3 candidates gives 3 picks, and 0 candidates gives none.
            float takeBallCount = GameMath.Min(TargetBallCount, replaceableBalls.Count);

            for (int i = 0; i < takeBallCount; i++)
            {
                Tile targetTile = Random.Pick(replaceableBalls);
                // Removing each picked tile from the candidate list stops the same ball from being
                // picked twice.
                replaceableBalls.Remove(targetTile);
                TargetBalls.Add(targetTile);
            }
        }

        public void ReserveBalls() => TargetBalls.ForEach(ReserveTile);

        public void ReserveTile(Tile tile)
        {
            // Clearing both flags keeps the ball from being exploded or treated as replaceable
            // while it waits to be repainted.
            tile.Explodable = false;
            tile.IsReplaceable = false;
        }

        public void PaintBalls() => TargetBalls.ForEach(PaintTile);
        public void PaintTile(Tile tile) => Level.ReplaceTile(CreateNewTile(), tile);

        private void InitTargetBallTagName() => TargetBallTagName = BallColorUtils.GetBallTagNameByBallColor(BallColor).ToString();

        private void InitNewTileItemData()
        {
            // The bool result of TryGetValue is ignored. If the tag is missing from the table,
            // NewBallItemData is set to the default ItemData value.
            World.GetGlobalComponent<ItemDataTable>().
            Items.TryGetValue(TargetBallTagName, out ItemData itemData);
            NewBallItemData = itemData;
        }
        /// <summary>
        /// Balls that already carry the target color's tag are skipped, since repainting them would
        /// change nothing.
        /// </summary>
        private List<Tile> GetReplaceableBalls() =>
       Level.ReplaceableBalls.Where(tile => tile.Tag != TargetBallTagName).ToList();

        /// <summary>
        /// The replacement tile is spawned from the template file named in NewBallItemData.
        /// </summary>
        private Tile CreateNewTile() =>
        Level.TileSpawner.GenerateTileByTemplateOrTableName(NewBallItemData.TemplateFilename).GetComponent<Tile>();
    }
}

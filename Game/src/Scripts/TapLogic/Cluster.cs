/*
 * Holds the tiles a tap will affect, each with its own delay before it is hit. It also keeps
 * CurrentMaxDelay, the largest delay so far, so each tile added through AddEachToNewLayer lands
 * one ClusterDelay after the previous one. Elements are unique by tile, because AddElement ignores
 * a tile that is already present. Removing or rescaling elements recomputes the maximum from what
 * remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Scripts.TapLogic
{
    /// <summary>
    /// Represents a group of Tiles which will get affected (get powerups, be blasted, etc.) by a Tap at another tile.
    /// A ClusterElement can have a CollectionDelay which then describes a delay before it's hit.
    /// </summary>
    public class Cluster : IEnumerable<IClusterElement>
    {
        public Tile FirstTile
        {
            // Setting throws unless exactly one element holds the given tile, so the tile must
            // already be in the cluster.
            get =>
                firstTileElement?.Tile;
            set =>
                firstTileElement = clusterElements.Single(element => element.Tile == value);
        }

        public ClusterProviderType ProviderType { get; }

        public IEnumerable<Tile> TilesInCluster =>
            this.clusterElements.Select(elem => elem.Tile);

        public System.Action<Tile> OnElementReplaced { get; set; } = null;

        /// <summary>
        /// Zero when there is no first element.
        /// </summary>
        public Time FirstTileCollectionDelay => firstTileElement?.CollectionDelay ?? Time.Zero;

        public int Count =>
            this.clusterElements?.Count ?? 0;

        public IEnumerable<Tile> HighlightedTilesInCluster =>
            this.clusterElements.Where(elem => elem.ShowHighlight).Select(elem => elem.Tile);

        public Time ClusterDelay { get; private set; }

        public Time CurrentMaxDelay { get; private set; } = Time.Zero;

        public int CreatedAt { get; private set; }

        private HashSet<IClusterElement> clusterElements = new HashSet<IClusterElement>();

        private IClusterElement firstTileElement = null;

        public Cluster(Time clusterDelay, ClusterProviderType providerType, Tile firstTile = null)
        {
            // Without a first tile this stays 0 until AddElement receives the first element.
            CreatedAt = firstTile?.World.TotalFrames ?? 0;
            ClusterDelay = clusterDelay;
            ProviderType = providerType;

            if (firstTile == null)
            {
                // Starting one step below zero makes the first tile added by AddEachToNewLayer get
                // a delay of exactly zero. For example, with a ClusterDelay of 0.008 and three
                // tiles, the delays come out as 0, 0.008 and 0.016.
                CurrentMaxDelay = -clusterDelay;
                return;
            }

            var firstClusterElement = new ClusterElement
            {
                Tile = firstTile,
                ShowHighlight = true
            };
            clusterElements.Add(firstClusterElement);
            this.firstTileElement = firstClusterElement;
        }

        public Cluster(Cluster clusterToCopy)
        {
            // The new set means later adds and removes on either cluster do not affect the other.
            // OnElementReplaced is not carried over.
            this.clusterElements = new HashSet<IClusterElement>(clusterToCopy.clusterElements);
            CurrentMaxDelay = clusterToCopy.CurrentMaxDelay;
            this.firstTileElement = clusterToCopy.firstTileElement;
            CreatedAt = clusterToCopy.CreatedAt;
            ClusterDelay = clusterToCopy.ClusterDelay;
            ProviderType = clusterToCopy.ProviderType;
        }

        public void RemoveTileFromCluster(Tile tileToRemove)
        {
            if (this.TilesInCluster.Contains(tileToRemove))
            {
                if (this.FirstTile == tileToRemove)
                {
                    // A HashSet has no defined order, so the new first element can be any
                    // remaining element. It is null if no other element is left.
                    this.firstTileElement = this.clusterElements.FirstOrDefault(clusterElement =>
                        clusterElement.Tile != tileToRemove);
                }

                this.clusterElements.RemoveWhere(element => element.Tile == tileToRemove);

                // Max throws on an empty sequence, so an emptied cluster resets the maximum
                // directly.
                if (this.clusterElements.Count > 0)
                {
                    UpdateMaxDelay();
                }
                else
                {
                    CurrentMaxDelay = Time.Zero;
                }

                return;
            }
        }

        public void AddEachToNewLayer(
            IEnumerable<Tile> newTiles,
            Func<Tile, bool> showHighlight = null)
        {
            foreach (var newTile in newTiles)
            {
                // The counter advances for every tile passed in, including one that AddElement
                // then skips as a duplicate.
                CurrentMaxDelay += ClusterDelay;
                AddElement(new ClusterElement()
                {
                    CollectionDelay = CurrentMaxDelay,
                    Tile = newTile,
                    ShowHighlight = showHighlight?.Invoke(newTile) ?? true
                });
            }
        }

        public void AddElement(IClusterElement clusterElement)
        {
            if (!this.TilesInCluster.Contains(clusterElement.Tile))
            {
                // The first element into an empty cluster becomes its first tile and sets the
                // creation frame.
                if (Count == 0)
                {
                    this.firstTileElement = clusterElement;
                    CreatedAt = clusterElement.Tile.World.TotalFrames;
                }

                this.clusterElements.Add(clusterElement);

                if (clusterElement.CollectionDelay > CurrentMaxDelay)
                {
                    CurrentMaxDelay = clusterElement.CollectionDelay;
                }

                return;
            }
        }

        public void ScaleCollectionDelayWith(float scale)
        {
            // The cast requires every element to be a ClusterElement, and the foreach throws
            // otherwise.
            foreach (ClusterElement clusterElement in this.clusterElements)
            {
                clusterElement.CollectionDelay *= scale;
            }

            UpdateMaxDelay();
        }

        private void UpdateMaxDelay()
        {
            this.CurrentMaxDelay = clusterElements
                .Max(clusterElement => clusterElement.CollectionDelay);
        }

        IEnumerator<IClusterElement> IEnumerable<IClusterElement>.GetEnumerator()
        {
            return clusterElements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return clusterElements.GetEnumerator();
        }

        public override string ToString() =>
            $"By={ProviderType} | First={FirstTile.GameObject} | Count={Count}";
    }
}

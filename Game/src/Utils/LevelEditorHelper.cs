/*
 * Static helpers for the level editor that read and write scene data through engine components.
 * Lookups fetch global data tables from a World. Geometry helpers convert between an editor's
 * corner points and a BoxCollider2D's Size and Offset, either on the object itself or on a child
 * named StageArea, and between point arrays and a Catenary2D. Trigger-area helpers check for, add
 * or remove the collider and rigid body that a TriggerAreaStageCondition uses, and create the
 * StageArea child when needed. Each property these helpers assign is followed by
 * SetPropertyOverriden with that property's name.
 */
using System.Collections.Generic;
using System.Linq;

using Game.DataTables;
using Game.Scripts.Conditions.StageConditions;
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Ixtarex.Templates;

using TriggerAreaStageCondition = Game.Scripts.Conditions.StageConditions.TriggerAreaStageCondition;

namespace Game.Utils
{
    public static class LevelEditorHelper
    {
        public static ItemDataTable GetItemDataTable(World world)
        {
            return world.GetGlobalComponent<ItemDataTable>();
        }

        public static CharacterDataTable GetCharacterDataTable(World world)
        {
            return world.GetGlobalComponent<CharacterDataTable>();
        }

        public static TileConnectionDataTable GetTileConnectionDataTable(World world)
        {
            return world.GetGlobalComponent<TileConnectionDataTable>();
        }

        public static Dictionary<string, string> GetTags(World world)
        {
            return world.GetGlobalComponent<ItemDataTable>().TagsDict;
        }

        /// <summary>
        /// The editor uses templates to display the tiles, so the mesh template must be the one
        /// set as MeshComponent's Mesh.
        /// </summary>
        public static string GetMeshPathForTemplate(World world, string templatePath)
        {
            // Returns null for a missing world or an empty path, and also when the item table is
            // absent or no item matches.
            if (world == null || string.IsNullOrEmpty(templatePath))
                return null;

            var itemDataTable = world.GetGlobalComponent<ItemDataTable>();
            if (itemDataTable != null)
            {
                // This is a linear scan. The first item in the table's enumeration order whose
                // TemplateFilename equals templatePath exactly (ordinal, case-sensitive) supplies
                // the mesh template.
                foreach (var item in itemDataTable.Items)
                {
                    if (item.Value.TemplateFilename == templatePath)
                        return item.Value.MeshTemplate;
                }
            }

            return null;
        }

        public static void SetCatenaryPoints(this GameObject gameObject, Vector2[] points)
        {
            // Does nothing if the object has no Catenary2D. The array is copied into a new list,
            // so later edits to the caller's array do not reach the component.
            var catenary = gameObject.GetComponent<Catenary2D>();
            if (catenary != null)
            {
                catenary.Points = points.ToList();
                catenary.SetPropertyOverriden("Points");
            }
        }

    /// <summary>
    /// Points and offset are relative to the GameObject.
    /// </summary>
        public static void SetTriggerAreaPoints(GameObject gameObject, Vector2[] points, Vector2? offset)
        {
            SetPointsForBoxCollider(gameObject, points, offset);
        }

        public static void SetStageAreaPoints(GameObject gameObject, Vector2[] points)
        {
            // If the object has no child named StageArea, nothing changes; GetOrAddStageArea is
            // the variant that creates one.
            var stageAreaGameObject = gameObject.GetChildByName("StageArea");
            if (stageAreaGameObject != null)
            {
                SetPointsForBoxCollider(stageAreaGameObject, points, null);
            }
        }

        public static Vector2 GetBoxColliderOffset(GameObject gameObject)
        {
            var boxCollider = gameObject.GetComponent<BoxCollider2D>();
            if (boxCollider != null)
                return boxCollider.Offset;

            // An object without a BoxCollider2D also yields Vector2.Zero, so callers cannot tell
            // that case apart from a collider with zero offset.
            return Vector2.Zero;
        }

        /// <summary>
        /// Edit BoxCollider2D properties given Points to generate Size and Offset is provided
        /// </summary>
        public static void SetPointsForBoxCollider(GameObject gameObject, Vector2[] points, Vector2? offset)
        {
            var boxCollider = gameObject.GetComponent<BoxCollider2D>();
            if (boxCollider != null)
            {
                // Size is the bounding extent of the points, so their order does not matter; for
                // example, (-1,2) and (3,-4) give Size (4,6). The points' position does not set
                // Offset, which changes only when offset is supplied.
                var XValues = points.Select(p => p.X).ToArray();
                var YValues = points.Select(p => p.Y).ToArray();
                var Size = new Vector2 { X = GameMath.Max(XValues) - GameMath.Min(XValues), Y = GameMath.Max(YValues) - GameMath.Min(YValues) };

                boxCollider.Size = Size;
                boxCollider.SetPropertyOverriden("Size");

                if (offset.HasValue)
                {
                    boxCollider.Offset = offset.Value;
                    boxCollider.SetPropertyOverriden("Offset");
                }
            }
        }

        public static Vector2[] GetCatenaryPoints(this GameObject gameObject)
        {
            var catenary = gameObject.GetComponent<Catenary2D>();
            // Null when the object has no Catenary2D, otherwise a new array copied from its
            // points.
            return catenary?.Points.ToArray();
        }

    /// <summary>
    /// Points are relative to the GameObject.
    /// </summary>
        public static Vector2[] GetGoalAreaPoints(GameObject gameObject)
        {
            return GetPointsFromBoxCollider(gameObject);
        }

    /// <summary>
    /// Points relative to the StageArea child gameObject.
    /// </summary>
        public static Vector2[] GetStageAreaPoints(GameObject gameObject)
        {
            var stageAreaGameObject = gameObject.GetChildByName("StageArea");
            return stageAreaGameObject != null ? GetPointsFromBoxCollider(stageAreaGameObject) : null;
        }

        /// <summary>
        /// Generates a list of two vectors from a BoxCollider2D.
        /// </summary>
        public static Vector2[] GetPointsFromBoxCollider(GameObject gameObject)
        {
            var boxCollider = gameObject.GetComponent<BoxCollider2D>();
            // The two points are the top-left (min X, max Y) and bottom-right (max X, min Y)
            // corners, relative to the object. For example, Offset (2,3) and Size (4,6) give (0,6)
            // and (4,0), and passing those back to SetPointsForBoxCollider restores Size (4,6).
            return boxCollider != null ? new Vector2[]
            {
                new Vector2(boxCollider.Offset.X - boxCollider.Size.X / 2, boxCollider.Offset.Y + boxCollider.Size.Y / 2),
                new Vector2(boxCollider.Offset.X + boxCollider.Size.X / 2, boxCollider.Offset.Y - boxCollider.Size.Y / 2)
            }
            : null;
        }

        public static bool CheckTriggerAreaSetup(GameObject gameObject, bool addComponentsIfNotPresent)
        {
            // Without a TriggerAreaStageCondition the setup is reported as invalid and nothing is
            // added, whatever addComponentsIfNotPresent says.
            var triggerAreaStageCondition = gameObject.GetComponent<TriggerAreaStageCondition>();
            if (triggerAreaStageCondition == null)
            {
                return false;
            }

            var boxCollider2D = gameObject.GetComponent<BoxCollider2D>();
            if (boxCollider2D == null)
            {
                // When adding is not allowed, the first missing component ends the check with
                // false, so the rigid body may never be looked at.
                if (addComponentsIfNotPresent)
                {
                    boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
                    boxCollider2D.IsTrigger = true;
                    boxCollider2D.SetPropertyOverriden("IsTrigger");
                    boxCollider2D.SetName("TriggerArea");
                    boxCollider2D.SetPropertyOverriden("Name");
                }
                else
                {
                    return false;
                }
            }

            var rigidBody2D = gameObject.GetComponent<RigidBody2D>();
            if (rigidBody2D == null)
            {
                if (addComponentsIfNotPresent)
                {
                    rigidBody2D = gameObject.AddComponent<RigidBody2D>();
                    rigidBody2D.BodyType = RigidBodyType2D.Kinematic;
                    rigidBody2D.SetPropertyOverriden("BodyType");
                    rigidBody2D.SetName("TriggerAreaRigidbody");
                    rigidBody2D.SetPropertyOverriden("Name");
                }
                else
                {
                    return false;
                }
            }

            // True means the condition, a BoxCollider2D and a RigidBody2D are all present, whether
            // found or just added.
            return true;
        }

        public static GameObject GetOrAddStageArea(GameObject gameObject)
        {
            var stageAreaGameObject = gameObject.GetChildByName("StageArea");
            // A StageArea child is created only when none exists, so repeated calls return the
            // same child.
            if (stageAreaGameObject == null)
            {
                stageAreaGameObject = gameObject.World.CreateObject(name: "StageArea");
                stageAreaGameObject.Parent = gameObject;
                stageAreaGameObject.SetPropertyOverriden("Parent");

                var stageAreaBoxCollider2D = stageAreaGameObject.AddComponent<BoxCollider2D>();
                stageAreaBoxCollider2D.IsTrigger = true;
                stageAreaBoxCollider2D.SetPropertyOverriden("IsTrigger");

                // The object must carry a Stage component, because the result is used without a
                // null check; its StageArea is pointed at the new child.
                var stage = gameObject.GetComponent<Scripts.Stages.Stage>();
                stage.StageArea = stageAreaGameObject;
                stage.SetPropertyOverriden("StageArea");
            }
            return stageAreaGameObject;
        }

    /// <summary>
    /// Use vector3 to vector2
    /// </summary>
        public static Vector2 ToVector2(this Vector3 vector3)
        {
            return new Vector2(vector3);
        }

    /// <summary>
    /// Use vector2 to vector3
    /// </summary>
        public static Vector3 ToVector3(this Vector2 vector2)
        {
            return new Vector3(vector2, 0);
        }

        public static Dictionary<GameObject, Vector2[]> GetCatenaryPoints(World world, bool withCrab)
        {
            // Only active Catenary2D components are considered. A catenary is kept when the
            // presence of a CrabAnimationController on its parent object matches withCrab.
            List<Catenary2D> catenaries = world.EnumerateActiveComponents<Catenary2D>().ToList();
            Dictionary<GameObject, Vector2[]> points = new Dictionary<GameObject, Vector2[]>();
            foreach (Catenary2D catenary in catenaries)
            {

                bool hasCrab = catenary.GameObject.Parent.AllComponents.OfType<Game.Characters.Animators.CrabAnimationController>().Any();

                if (withCrab != hasCrab)
                    continue;
                // Keyed by the catenary's own GameObject; Dictionary.Add throws ArgumentException
                // if two catenaries on the same object pass the filter.
                points.Add(catenary.GameObject, catenary.Points.ToArray());
            }
            return points;
        }

        public static void CreateRequirementsOfTriggerAreaStageCondition(GameObject stageGameObject)
        {
            // Adds a RigidBody2D and a BoxCollider2D without checking for existing ones, and
            // configures each only when AddComponent returns a non-null component.
            if (stageGameObject.AddComponent<RigidBody2D>() is { } rigidbody)
            {
                rigidbody.Name = "RigidBodyTriggerArea";
                rigidbody.SetPropertyOverriden(nameof(rigidbody.Name));
            }

            if (stageGameObject.AddComponent<BoxCollider2D>() is { } boxCollider)
            {
                var stageArea = GetOrAddStageArea(stageGameObject);
                var aabb = AxisBox2.FromPoints(GetPointsFromBoxCollider(stageArea));

                // areaFinish is the bottom edge of the stage area in the stage object's space: the
                // lowest Y of the StageArea collider plus the child's local Y. For example,
                // collider Offset (0,0), Size (100,40) and LocalPosition.Y 20 give a min Y of -20,
                // so areaFinish is 0 and the trigger spans Y -10 to 0.
                float areaFinish = aabb.MinEdge.Y + stageArea.LocalPosition.Y;

                boxCollider.Name = "TriggerArea";
                boxCollider.SetPropertyOverriden(nameof(boxCollider.Name));

                boxCollider.IsTrigger = true;
                boxCollider.SetPropertyOverriden(nameof(boxCollider.IsTrigger));

                // A fixed 50 by 10 box, centred horizontally on the stage object because the
                // offset X is 0.
                boxCollider.Size = new Vector2(50, 10);
                boxCollider.SetPropertyOverriden(nameof(boxCollider.Size));

                // Subtracting half the height, 5, lowers the centre so the box hangs below areaFinish
                // rather than straddling it.
                boxCollider.Offset = new Vector2(0, areaFinish - (boxCollider.Size.Y * .5f));
                boxCollider.SetPropertyOverriden(nameof(boxCollider.Offset));
            }
        }

        public static void RemoveRequirementsOfTriggerAreaStageCondition(GameObject stageGameObject)
        {
            // Reverses the create method by removing a RigidBody2D and a BoxCollider2D; the
            // StageArea child made by GetOrAddStageArea stays in place.
            stageGameObject.RemoveComponent<RigidBody2D>();
            stageGameObject.RemoveComponent<BoxCollider2D>();
        }
    }
}

/*
 * Removes each loaded TreeBase, each Destructible of Default or Tree type, and each Pickable
 * within a radius of a point, and reports whether any removal was refused. The console command
 * clears around the local player using full 3D distance and shows the private-zone message when
 * something was refused. Clear can also be called with a flat test that ignores height.
 */
using Jotunn.Entities;
using UnityEngine;

namespace MyDirtyHoe.ConsoleCommands
{
    public class RemoveForestry : ConsoleCommand
    {
        public override string Name => "remove_forestry";
        /// <summary>
        /// Built each time it is read, so the help text shows the current radius config value.
        /// </summary>
        public override string Help => "removes trees, shrubs, rocks etc in a " + MainConfig.forestRadius.Value + "m radius";

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            if (!Clear(player.transform.position, MainConfig.forestRadius.Value, false))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
            }
        }

        internal static bool Clear(Vector3 center, float radius, bool flat)
        {
            bool denied = false;

            foreach (TreeBase tree in Object.FindObjectsByType<TreeBase>(FindObjectsSortMode.None))
            {
                if (InRange(tree.transform.position, center, radius, flat))
                {
                    // The |= makes a single refusal stick while the loop still removes everything
                    // else; Clear returns true only when no DestroyOwned call returned false.
                    denied |= !RemovePieces.DestroyOwned(tree.GetComponent<ZNetView>());
                }
            }
            foreach (Destructible destructible in Object.FindObjectsByType<Destructible>(FindObjectsSortMode.None))
            {
                // Destructibles of any other type are left in place.
                if (destructible.m_destructibleType is DestructibleType.Default or DestructibleType.Tree)
                {
                    if (InRange(destructible.transform.position, center, radius, flat))
                    {
                        denied |= !RemovePieces.DestroyOwned(destructible.GetComponent<ZNetView>());
                    }
                }
            }
            foreach (Pickable pickable in Object.FindObjectsByType<Pickable>(FindObjectsSortMode.None))
            {
                if (InRange(pickable.transform.position, center, radius, flat))
                {
                    denied |= !RemovePieces.DestroyOwned(pickable.GetComponent<ZNetView>());
                }
            }

            return !denied;
        }

        private static bool InRange(Vector3 position, Vector3 center, float radius, bool flat)
        {
            // With flat, height is ignored: an object 3 m away horizontally and 10 m up counts as
            // inside a 5 m radius. The check is strict, so an object exactly at the radius is
            // excluded.
            if (flat) { position.y = center.y; }
            return Vector3.Distance(position, center) < radius;
        }
    }
}

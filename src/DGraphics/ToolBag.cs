/*
 * Holds a bag's grid position, its item list and an attached GameObject. Dispose empties and drops
 * the list and releases the object reference without destroying the object.
 */
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.Explore;

namespace OBTANEX.DGraphics
{
    public class ToolBag
    {
        public const int Count = 2;
        public DPoint Pos;
        public List<Item> Items;
        public GameObject GameObject;


        public ToolBag(int x, int y)
        {
            Pos = new DPoint(x, y);
            Items = new List<Item>();
        }

        public void Dispose()
        {
            Items.Clear();
            Items = null;
            GameObject = null;
        }
    }
}
